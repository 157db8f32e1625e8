// Stand-in for MaterialDesignThemes.Wpf (Material Design controls for WPF, not served here): plain
// WPF controls with the names, properties and events the client's code and XAML use. They look
// plain, but they work: the snackbar shows queued messages, dialogs open and close, chips can be
// deleted.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The library's icon kind enumeration has thousands of members, but this stub defines only
    /// these seven, so XAML naming any other kind fails to parse here.
    /// </summary>
    public enum PackIconKind
    {
        Abc,
        AlertOutline,
        CardPlus,
        CheckBoldOutline,
        House,
        Information,
        ShieldKeyOutline
    }

    public enum ColorZoneMode
    {
        Custom,
        PrimaryMid,
        SecondaryMid
    }

    /// <summary>An icon, shown here as the name of its kind.</summary>
    public class PackIcon : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(PackIconKind.Abc, (d, e) => ((PackIcon)d).Text = e.NewValue.ToString()));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    /// <summary>A zone whose background follows its mode; Custom keeps the background it is given.</summary>
    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone),
            new FrameworkPropertyMetadata(ColorZoneMode.Custom, (d, e) => ((ColorZone)d).ApplyMode()));

        public ColorZoneMode Mode
        {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        private void ApplyMode()
        {
            // The library takes zone brushes from the current theme's palette, while this stub
            // paints fixed brushes and ignores the theme.
            if (Mode == ColorZoneMode.PrimaryMid) Background = Brushes.SeaGreen;
            else if (Mode == ColorZoneMode.SecondaryMid) Background = Brushes.IndianRed;
            else ClearValue(BackgroundProperty);
        }
    }

    /// <summary>A tag; clicking a deletable chip raises DeleteClick.</summary>
    public class Chip : Button
    {
        public static readonly RoutedEvent DeleteClickEvent = EventManager.RegisterRoutedEvent(nameof(DeleteClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Chip));
        public static readonly DependencyProperty IsDeletableProperty = DependencyProperty.Register(nameof(IsDeletable), typeof(bool), typeof(Chip));

        public bool IsDeletable
        {
            get => (bool)GetValue(IsDeletableProperty);
            set => SetValue(IsDeletableProperty, value);
        }

        public event RoutedEventHandler DeleteClick
        {
            add => AddHandler(DeleteClickEvent, value);
            remove => RemoveHandler(DeleteClickEvent, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Here any click on a deletable chip raises DeleteClick right after Click, whereas in
            // the library only the chip's own delete button raises it.
            if (IsDeletable) RaiseEvent(new RoutedEventArgs(DeleteClickEvent, this));
        }
    }

    public interface ISnackbarMessageQueue
    {
        void Enqueue(object content);

        void Enqueue(object content, object? actionContent, Action<object?>? actionHandler, object? actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null);
    }

    /// <summary>A message waiting in a snackbar queue.</summary>
    public record SnackbarMessage(object Content, object? ActionContent, Action<object?>? ActionHandler, object? ActionArgument, TimeSpan Duration);

    /// <summary>Messages shown one after another by the snackbars bound to the queue.</summary>
    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private readonly TimeSpan _duration;
        private readonly List<SnackbarMessage> _messages = new();

        public SnackbarMessageQueue() : this(TimeSpan.FromSeconds(3)) { }

        public SnackbarMessageQueue(TimeSpan messageDuration) { _duration = messageDuration; }

        /// <summary>Raised when a message joins the queue.</summary>
        public event EventHandler? MessageQueued;

        public void Enqueue(object content) => Enqueue(content, null, null, null, false, false);

        public void Enqueue(object content, object? actionContent, Action<object?>? actionHandler, object? actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            var message = new SnackbarMessage(content, actionContent, actionHandler, actionArgument, durationOverride ?? _duration);
            lock (_messages)
            {
                // A message equal to one still waiting is dropped, unless told never to consider it a duplicate.
                if (!neverConsiderToBeDuplicate && _messages.Any(m => Equals(m.Content, content))) return;
                if (promote) _messages.Insert(0, message); else _messages.Add(message);
            }
            MessageQueued?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Takes the next message; null when none waits.</summary>
        public SnackbarMessage? Dequeue()
        {
            lock (_messages)
            {
                if (_messages.Count == 0) return null;
                var message = _messages[0];
                _messages.RemoveAt(0);
                return message;
            }
        }
    }

    /// <summary>Shows its queue's messages in turn, each for its duration; the action button runs the message's action.</summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new FrameworkPropertyMetadata(null, (d, e) => ((Snackbar)d).OnQueueChanged((SnackbarMessageQueue?)e.OldValue, (SnackbarMessageQueue?)e.NewValue)));

        private readonly DispatcherTimer _timer = new();

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            _timer.Tick += (s, e) => ShowNext();
        }

        public SnackbarMessageQueue? MessageQueue
        {
            get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private void OnQueueChanged(SnackbarMessageQueue? oldQueue, SnackbarMessageQueue? newQueue)
        {
            if (oldQueue != null) oldQueue.MessageQueued -= OnMessageQueued;
            if (newQueue != null) newQueue.MessageQueued += OnMessageQueued;
        }

        private void OnMessageQueued(object? sender, EventArgs e) => Dispatcher.BeginInvoke(() => { if (!_timer.IsEnabled) ShowNext(); });

        private void ShowNext()
        {
            _timer.Stop();
            var message = MessageQueue?.Dequeue();
            if (message == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            var panel = new DockPanel();
            if (message.ActionContent != null)
            {
                var action = new Button { Content = message.ActionContent };
                action.Click += (s, e) => { message.ActionHandler?.Invoke(message.ActionArgument); ShowNext(); };
                DockPanel.SetDock(action, Dock.Right);
                panel.Children.Add(action);
            }
            panel.Children.Add(new ContentPresenter { Content = message.Content });
            Content = panel;
            Visibility = Visibility.Visible;
            _timer.Interval = message.Duration > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : message.Duration;
            _timer.Start();
        }
    }

    /// <summary>Closes the open dialog; its parameter becomes the dialog's result.</summary>
    public sealed class DialogCloseCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => Execute(parameter, null);
        /// <summary>
        /// In the library the close command is a routed command handled by the nearest DialogHost;
        /// this one always reports it can execute and closes whichever dialog was opened last, or
        /// does nothing when none is open.
        /// </summary>
        public void Execute(object? parameter, IInputElement? target) => DialogHost.Close(parameter);
    }

    /// <summary>Hosts content and a dialog content that opens as a modal window over it.</summary>
    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        private static readonly Stack<(Window Window, object? Result)> _open = new();

        public static DialogCloseCommand CloseDialogCommand { get; } = new();

        public object? DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        internal static object? Show(DependencyObject host, object content)
        {
            var window = new Window
            {
                Content = content,
                Owner = Window.GetWindow(host),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.ToolWindow,
                DataContext = (host as FrameworkElement)?.DataContext
            };
            _open.Push((window, null));
            try
            {
                window.ShowDialog();
                return _open.Peek().Result;
            }
            finally
            {
                _open.Pop();
                // The content goes back to its host, so the dialog can open again.
                window.Content = null;
            }
        }

        internal static void Close(object? result)
        {
            if (_open.Count == 0) return;
            var (window, _) = _open.Pop();
            _open.Push((window, result));
            window.Close();
        }
    }

    /// <summary>Lets a password box's password be bound: the attached Password follows the box both ways.</summary>
    public static class PasswordBoxAssist
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxAssist),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public static string GetPassword(DependencyObject element) => (string)element.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject element, string value) => element.SetValue(PasswordProperty, value);

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not PasswordBox box) return;
            box.PasswordChanged -= OnBoxPasswordChanged;
            if (box.Password != (string?)e.NewValue) box.Password = (string?)e.NewValue ?? string.Empty;
            box.PasswordChanged += OnBoxPasswordChanged;
        }

        private static void OnBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            SetPassword(box, box.Password);
        }
    }

    /// <summary>
    /// ShowDialog here blocks in a modal window's message loop and returns an already completed
    /// task, whereas the library shows the content in the DialogHost's own overlay and returns a
    /// task that completes when the dialog closes.
    /// </summary>
    public static class DialogHostEx
    {
        /// <summary>Opens the content as a dialog over the host's window; ends with the close command's parameter.</summary>
        public static Task<object?> ShowDialog(this DependencyObject host, object content)
            => Task.FromResult(DialogHost.Show(host, content));
    }
}
