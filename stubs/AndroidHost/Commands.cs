// Part of the Android system stand-in (see Program.cs): the user's actions read from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Views;
using ValneTia.XamarinFormsUI;
using View = Xamarin.Forms.View;
using TurboVUiForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace TurboVUiAndroidHost
{
    /// <summary>
    /// What a user does, one line of standard input each, carried out on the main thread:
    ///   tap TEXT          a toolbar item or icon button (by text or icon file), button, tab, list row
    ///                     (by title) or tappable label with that text on the page shown
    ///   type HINT=TEXT    types TEXT into the entry whose hint is HINT
    ///   choose TEXT       answers the dialog, alert or action sheet shown last with its button TEXT
    ///   menu TEXT         the context-menu button of the list row with that title
    ///   text NAME=TEXT    sends TEXT to the subscriber NAME (through ClientController.Texts; the
    ///                     app has no page to write a text)
    ///   ptt down|up       a finger down on, or off, the push-to-talk button
    ///   key down|up CODE  a hardware key (Android key code) goes down or up
    ///   notification ID   taps the notification with that id
    ///   removetask        swipes the app away from the recent apps
    ///   slide TEXT=VALUE  moves the slider under the label starting with TEXT to VALUE
    ///   back              the back button
    ///   show              prints the page shown again
    ///   wait MS           waits before the next line
    /// </summary>
    public static class Commands
    {
        public static void Run(string line, Page page)
        {
            string command = line.Trim();
            string argument = command.Contains(' ') ? command.Substring(command.IndexOf(' ') + 1).Trim() : "";
            switch (command.Split(' ')[0])
            {
                case "tap": Tap(page, argument); break;
                case "type": Type(page, argument); break;
                case "choose": Choose(argument); break;
                case "menu": Menu(page, argument); break;
                case "text": SendText(argument); break;
                case "ptt": Touch(page, argument == "down" ? MotionEventActions.Down : MotionEventActions.Up); break;
                case "slide": Slide(page, argument); break;
                case "key": Key(argument); break;
                case "notification": global::AndroidHost.Current.TapNotification(int.Parse(argument)); break;
                case "removetask": global::AndroidHost.Current.RemoveTask(); break;
                case "back": page.Navigation.PopAsync(); break;
                case "show": global::AndroidHost.Current.Print(PageText.Describe(page)); break;
                case "": break;
                default: global::AndroidHost.Current.Print("Unknown command: " + line); break;
            }
        }

        private static void Tap(Page page, string text)
        {
            Page shown = page is TabbedPage tabs ? tabs.CurrentPage : page;
            ToolbarItem tool = page.ToolbarItems.Concat(shown.ToolbarItems)
                .FirstOrDefault(t => t.Text == text || (t.IconImageSource as FileImageSource)?.File == text);
            if (tool != null)
            {
                ((IMenuItemController)tool).Activate();
                return;
            }
            if (page is TabbedPage tabbed && tabbed.Children.FirstOrDefault(c => c.Title == text) is Page tab)
            {
                tabbed.CurrentPage = tab;
                return;
            }
            foreach (Element element in Elements(shown))
            {
                if (element is ImageButton icon && (icon.Source as FileImageSource)?.File == text)
                {
                    icon.SendPressed();
                    icon.SendReleased();
                    icon.SendClicked();
                    return;
                }
                if (element is Button button && button.Text == text)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                if (element is ListView list)
                {
                    object[] rows = (list.ItemsSource as IEnumerable ?? new object[0]).Cast<object>().ToArray();
                    int index = Array.FindIndex(rows, r => r is ListViewItemModel m && m.Title == text);
                    if (index >= 0)
                    {
                        list.NotifyRowTapped(index, null);
                        return;
                    }
                }
                if (element is Label label && label.Text == text)
                {
                    // The tap goes to the nearest view around the label that takes taps.
                    for (Element target = label; target != null; target = target.Parent)
                    {
                        TapGestureRecognizer tap = (target as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (tap == null) continue;
                        tap.SendTapped((View)target);
                        return;
                    }
                }
            }
            global::AndroidHost.Current.Print("Nothing to tap: " + text);
        }

        private static void Key(string argument)
        {
            string[] part = argument.Split(' ');
            global::AndroidHost.Current.PressKey((Keycode)int.Parse(part[1]), part[0] == "down" ? KeyEventActions.Down : KeyEventActions.Up);
        }

        private static void Choose(string button)
        {
            var dialog = global::AndroidHost.Current.Dialogs.LastOrDefault(d => d.IsShowing) as global::Android.App.AlertDialog;
            if (dialog != null && (dialog.PositiveButtonText == button || dialog.NegativeButtonText == button))
            {
                dialog.Click(dialog.PositiveButtonText == button ? -1 : -2);
                return;
            }
            object pending = global::AndroidHost.Current.PendingChoice;
            global::AndroidHost.Current.PendingChoice = null;
            if (pending is ActionSheetArguments sheet) sheet.SetResult(button);
            else if (pending is AlertArguments alert) alert.SetResult(button == alert.Accept);
            else global::AndroidHost.Current.Print("Nothing to choose from");
        }

        private static void Menu(Page page, string title)
        {
            ListViewItemModel row = Elements(page).OfType<ListView>().SelectMany(l => (l.ItemsSource as IEnumerable ?? new object[0]).OfType<ListViewItemModel>())
                .FirstOrDefault(r => r.Title == title && r.IsContextMenuIconVisible);
            if (row == null) global::AndroidHost.Current.Print("No menu on row: " + title);
            else row.ContextMenuClickCommand.Execute(null);
        }

        private static void SendText(string argument)
        {
            int equals = argument.IndexOf('=');
            string name = argument.Substring(0, equals);
            var controller = TurboVUiAppController.TurboVUIClient.Instance.ClientController;
            var status = controller.Statuses.GetAllSubscriberStatus().FirstOrDefault(s => s.user.ToDisplayString() == name);
            if (status == null) global::AndroidHost.Current.Print("No subscriber: " + name);
            else controller.Texts.SendText(argument.Substring(equals + 1), status.user);
        }

        /// <summary>
        /// The touch goes to the native button that the button's renderer made.
        /// </summary>
        private static void Touch(Page page, MotionEventActions action)
        {
            TouchableButton button = Elements(page).OfType<TouchableButton>().FirstOrDefault();
            var renderer = button == null ? null : Platform.GetRenderer(button) as ButtonRenderer;
            if (renderer == null) global::AndroidHost.Current.Print("No push-to-talk button on this page");
            else renderer.Control.DispatchTouch(new MotionEvent(action));
        }

        private static void Slide(Page page, string argument)
        {
            int equals = argument.IndexOf('=');
            string text = argument.Substring(0, equals);
            Page shown = page is TabbedPage tabs ? tabs.CurrentPage : page;
            Label label = Elements(shown).OfType<Label>().FirstOrDefault(l => l.Text != null && l.Text.StartsWith(text));
            Slider slider = (label?.Parent as Layout<View>)?.Children.OfType<Slider>().FirstOrDefault();
            if (slider == null) global::AndroidHost.Current.Print("No slider: " + text);
            else slider.Value = double.Parse(argument.Substring(equals + 1), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void Type(Page page, string argument)
        {
            int equals = argument.IndexOf('=');
            string hint = argument.Substring(0, equals), text = argument.Substring(equals + 1);
            Page shown = page is TabbedPage tabs ? tabs.CurrentPage : page;
            Entry entry = Elements(shown).OfType<Entry>().FirstOrDefault(e => e.Placeholder == hint);
            if (entry == null) global::AndroidHost.Current.Print("No entry: " + hint);
            else entry.Text = text;
        }

        public static IEnumerable<Element> Elements(Element root)
        {
            yield return root;
            if (root is IElementController controller)
                foreach (Element child in controller.LogicalChildren.ToArray())
                    foreach (Element element in Elements(child))
                        yield return element;
        }
    }
}
