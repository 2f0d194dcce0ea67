// Stand-in for what WinUI shows (part of the WinUI host stand-in): a text renderer. After each
// action it prints the page on top: its visible labels, its buttons numbered, switches, sliders
// and pickers with their values; font family and size beside a text where they are set. It reads
// typed lines: a number presses that button or toggles that switch; a number and a value sets that
// slider or picks that picker item; 0 is the back arrow of the window's navigation bar, shown when
// there is a page to go back to. Each DisplayAlert is printed with its choices and answered by
// the next line. End of input ends the program.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui
{
    class TextHost(IServiceProvider services, UIThreadContext ui) : IKeyedServiceProvider
    {
        readonly Queue<(AlertArguments Alert, TaskCompletionSource<bool> Answer)> alerts = new();
        readonly List<View> controls = [];
        MauiContext context = null!;
        Window window = null!;

        // The window's page: the app's shell, or a new one that the app puts in its place.
        Shell shell => (Shell)window.Page!;
        Page? Top => shell.CurrentPage;

        public void Run(IApplication app)
        {
            context = new MauiContext(this);
            window = (Window)app.CreateWindow(new ActivationState(context));
            var windowHandler = new WindowStandIn();
            windowHandler.SetMauiContext(context);
            window.Handler = windowHandler;

            while (true)
            {
                ui.RunUntilSettled(() => alerts.Count > 0 || Top?.Handler is null);
                if (Top is null)
                {
                    Show(shell);
                    ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                    continue;
                }
                if (Top.Handler is null)
                {
                    Show(Top);
                    continue;
                }
                string? line;
                if (alerts.Count > 0)
                {
                    var (alert, answer) = alerts.Peek();
                    Console.WriteLine($"【{alert.Title}】{alert.Message}");
                    Console.WriteLine(alert.Accept is null ? $"[1] {alert.Cancel}" : $"[1] {alert.Accept}  [2] {alert.Cancel}");
                    if ((line = ReadTyped()) is null) return;
                    alerts.Dequeue();
                    answer.SetResult(alert.Accept is not null && (line.Trim() == "1" || line.Trim() == alert.Accept));
                    continue;
                }
                controls.Clear();
                Console.WriteLine($"==== {Top.GetType().Name} {Top.Title} [{window.Width}×{window.Height}] ====");
                if (shell.Navigation.NavigationStack.Count > 1) Console.WriteLine("[0] ←");
                Print(Top);
                if ((line = ReadTyped()) is null) return;
                Act(line.Trim().Split(' ', 2));
            }
        }

        // Typed lines that come through a pipe are echoed, so the transcript reads as typed.
        static string? ReadTyped()
        {
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line is not null && Console.IsInputRedirected) Console.WriteLine(line);
            return line;
        }

        void Show(Page page)
        {
            var handler = new PageStandIn();
            handler.SetMauiContext(context);
            page.Handler = handler;
        }

        void Print(IVisualTreeElement element)
        {
            if (element is VisualElement { IsVisible: false }) return;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text))
                        Console.WriteLine(text.TrimEnd('\n') + Font(label.FormattedText?.Spans.FirstOrDefault() ?? (BindableObject)label));
                    break;
                case Button button:
                    Number(button, button.Text + Font(button) + (button.IsEnabled ? "" : "（押せません）"));
                    break;
                case Switch toggle:
                    Number(toggle, toggle.IsToggled ? "スイッチ オン" : "スイッチ オフ");
                    break;
                case Slider slider:
                    Number(slider, $"スライダー {slider.Value}（{slider.Minimum}～{slider.Maximum}）");
                    break;
                case Picker picker:
                    Number(picker, $"選択 {picker.SelectedItem ?? "なし"}");
                    foreach (var item in picker.Items) Console.WriteLine($"      ・{item}");
                    break;
            }
            foreach (var child in element.GetVisualChildren()) Print(child);
        }

        void Number(View control, string text)
        {
            controls.Add(control);
            Console.WriteLine($"[{controls.Count}] {text}");
        }

        static string Font(BindableObject element)
        {
            var family = element.IsSet(Label.FontFamilyProperty) ? $"フォント {element.GetValue(Label.FontFamilyProperty)}" : null;
            var size = element.IsSet(Label.FontSizeProperty) ? $"大きさ {element.GetValue(Label.FontSizeProperty)}" : null;
            return family is null && size is null ? "" : $"　〔{string.Join("・", new[] { family, size }.OfType<string>())}〕";
        }

        void Act(string[] typed)
        {
            if (typed[0] == "0" && shell.Navigation.NavigationStack.Count > 1)
            {
                shell.SendBackButtonPressed();
                return;
            }
            if (!int.TryParse(typed[0], out var number) || number < 1 || number > controls.Count) return;
            var value = typed.Length > 1 ? typed[1].Trim() : "";
            switch (controls[number - 1])
            {
                case Button button when button.IsEnabled:
                    ((IButton)button).Clicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case Slider slider when double.TryParse(value, out var v):
                    slider.Value = v;
                    break;
                case Picker picker when picker.Items.Contains(value):
                    picker.SelectedIndex = picker.Items.IndexOf(value);
                    break;
            }
        }

        // The app's services, with the answer to DisplayAlert that the window's alert manager looks for.
        public object? GetService(Type serviceType) => services.GetService(serviceType);
        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert"
                ? new Func<Page, AlertArguments, Task<bool>>(Alert)
                : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);
        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"{serviceType} {serviceKey}");

        Task<bool> Alert(Page page, AlertArguments alert)
        {
            var answer = new TaskCompletionSource<bool>();
            alerts.Enqueue((alert, answer));
            return answer.Task;
        }
    }

    class WindowStandIn() : ElementHandler<IElement, object>(ElementMapper)
    {
        protected override object CreatePlatformElement() => new();
    }

    class PageStandIn() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();
    }
}
