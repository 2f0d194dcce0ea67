/*
 * Plays packaged sound files on background threads at a shared volume. SetVolume maps the 0–100
 * setting to the 0.0–1.0 value that new players take. Each play call checks gSetting's on/off
 * flag, gets the audio manager MauiProgram registered, then polls until the sound ends and
 * disposes the player.
 */
using Plugin.Maui.Audio;
using System;

namespace pelneza
{
    public static class gSound
    {
        // 渡された音量(0-100)を0.0-1.0に変換してセット
        public static double _currentVolume = 0.5;
        /// <summary>
        /// Examples: 50 gives 0.5, 150 clamps to 1.0, and -10 clamps to 0.0.
        /// </summary>
        public static void SetVolume(int volume)
        {
            // 0:無音 ～ 100:最大
            _currentVolume = Math.Clamp(volume / 100.0, 0.0, 1.0);
        }

        /// <summary>
        /// 指定されたファイルをバックグラウンドのスレッドで再生します。
        /// </summary>
        public static int PlayMp3InNewThread(string fileName)
        {
            // 音の設定がオフなら何もしない
            if (!gSetting.m_音の有無) return 0;

            Thread soundThread = new Thread(async () =>
            {
                try
                {
                    // MauiProgramで登録したServicesからIAudioManagerを取得
                    var audioManager = MauiProgram.Services?.GetService<IAudioManager>();
                    if (audioManager == null) return;

                    // MAUIのリソースからストリームを開く
                    using var stream = await FileSystem.OpenAppPackageFileAsync(fileName);

                    // プレイヤーの作成
                    var player = audioManager.CreatePlayer(stream);
                    player.Volume = _currentVolume;

                    player.Play();

                    // 再生が開始されるまでわずかに待機
                    int retry = 0;
                    // Waits at most 10 × 50 ms = 500 ms for playback to start; if it never starts,
                    // the next loop ends at once.
                    while (!player.IsPlaying && retry < 10)
                    {
                        Thread.Sleep(50);
                        retry++;
                    }

                    // 再生が終わるまで待機
                    while (player.IsPlaying)
                    {
                        Thread.Sleep(100);
                    }

                    player.Dispose();
                }
                catch (Exception)
                {
                }
            })
            {
                // A background thread does not keep the process running, so exiting during a sound
                // is not held up.
                IsBackground = true
            };

            soundThread.Start();
            // 再生スレッドのIDを返します。
            return soundThread.ManagedThreadId;
        }
    }
}
