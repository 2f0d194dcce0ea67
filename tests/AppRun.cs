using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;

namespace pelneza.Tests;

/// <summary>
/// The built program, run as its users run it: typed lines in, printed pages out. Its working
/// folder (which holds the packaged database, as the program's own folder does) and its app-data
/// folder lie in a temp folder of their own.
/// </summary>
sealed class AppRun : IDisposable
{
    public static string Setting(string key) => typeof(AppRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    readonly string folder = Directory.CreateTempSubdirectory("pelneza-").FullName;
    readonly StringBuilder output = new();
    Process? process;
    Thread? reader;
    bool ended;

    public AppRun() => File.Copy(Setting("PackagedDb"), WorkingDb);

    public string WorkingDb => Path.Combine(folder, "history_2026_01_24.sqlite3");
    public string AppDataDb => Path.Combine(folder, "data", "pelneza", "Data", "history_2026_01_24.sqlite3");

    /// <summary>Starts the program and returns the title screen, once the background start has recorded the fonts.</summary>
    public string Start()
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(Setting("ProgramDir"), "pelneza.dll")])
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "data");
        lock (output) { output.Clear(); ended = false; }
        process = Process.Start(start)!;
        var stdout = process.StandardOutput;
        reader = new Thread(() =>
        {
            var buffer = new char[4096];
            int n;
            while ((n = stdout.Read(buffer)) > 0)
                lock (output) { output.Append(buffer, 0, n); Monitor.PulseAll(output); }
            lock (output) { ended = true; Monitor.PulseAll(output); }
        }) { IsBackground = true };
        reader.Start();
        var title = WaitForPrompt(0);
        WaitUntil(() => Query(AppDataDb, "SELECT COUNT(*) FROM 利用可能フォント").Single() is > 0L);
        return title;
    }

    /// <summary>Types one line and returns what the program printed for it, up to its next prompt or its end.</summary>
    public string Type(string line)
    {
        int from;
        lock (output) from = output.Length;
        process!.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
        return WaitForPrompt(from);
    }

    /// <summary>Ends the input and returns the program's exit code.</summary>
    public int End()
    {
        process!.StandardInput.Close();
        return ExitCode;
    }

    public int ExitCode => process!.WaitForExit(30_000) && reader!.Join(30_000) ? process.ExitCode : throw new TimeoutException(Printed);

    public string Printed { get { lock (output) return output.ToString(); } }

    /// <summary>Whether the text is printed within a few seconds (sounds are printed by threads of their own).</summary>
    public bool Prints(string text)
    {
        var deadline = DateTime.Now.AddSeconds(10);
        while (!Printed.Contains(text) && DateTime.Now < deadline) Thread.Sleep(50);
        return Printed.Contains(text);
    }

    string WaitForPrompt(int from)
    {
        var deadline = DateTime.Now.AddSeconds(30);
        lock (output)
        {
            while (!ended && output.ToString().IndexOf("\n> ", from, StringComparison.Ordinal) < 0)
            {
                if (DateTime.Now > deadline) throw new TimeoutException(output.ToString());
                Monitor.Wait(output, 1000);
            }
            return output.ToString(from, output.Length - from);
        }
    }

    static void WaitUntil(Func<bool> done)
    {
        var deadline = DateTime.Now.AddSeconds(30);
        while (!Try(done))
        {
            if (DateTime.Now > deadline) throw new TimeoutException();
            Thread.Sleep(50);
        }
    }

    static bool Try(Func<bool> done)
    {
        try { return done(); }
        catch (SqliteException) { return false; }
    }

    /// <summary>The first column of each row, from a database file that is only read.</summary>
    public static List<object> Query(string db, string sql)
    {
        using var connection = new SqliteConnection($"Data Source={db};Mode=ReadOnly;Pooling=False");
        connection.Open();
        using var command = new SqliteCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var rows = new List<object>();
        while (reader.Read()) rows.Add(reader.FieldCount == 1 ? reader.GetValue(0) : string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
        return rows;
    }

    public void Dispose()
    {
        if (process is { HasExited: false }) process.Kill();
        process?.WaitForExit();
        Directory.Delete(folder, true);
    }
}
