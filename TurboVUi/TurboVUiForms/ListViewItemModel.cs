/*
 * A bindable row model. Each property setter goes through Set, which compares the old and new
 * values, stores the new one and raises PropertyChanged under the caller's name.
 * IsContextMenuIconVisible has no setter of its own and is raised by hand. The nested RowCommand
 * gives row buttons an ICommand that can always execute, and ContextMenuCommand hands its own row
 * to OnClick.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// The row that a ListViewItemView shows: every property change is announced, so rows follow
    /// their model live.
    /// </summary>
    public class ListViewItemModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string title, detail, time, imageSource;
        private ImageLabelIconMode iconMode;
        /// <summary>
        /// The colors start at Color.Default, which leaves the look to the control until a color is
        /// set.
        /// </summary>
        private Color backgroundColor = Color.Default, titleColor = Color.Default, detailColor = Color.Default, timeColor = Color.Default;
        private bool isSelected, showContextMenuIcon;

        public ListViewItemModel()
        {
            // Every row gets its own command bound to itself, so a tap reports that row. The other
            // constructor chains here, so both constructors build it.
            ContextMenuClickCommand = new ContextMenuCommand(this);
        }

        public ListViewItemModel(string title, string detail, string imageSource, ImageLabelIconMode iconMode) : this()
        {
            // Writes to the fields, not the properties, so no PropertyChanged is raised while the
            // row is built.
            this.title = title;
            this.detail = detail;
            this.imageSource = imageSource;
            this.iconMode = iconMode;
        }

        public string Title { get { return title; } set { Set(ref title, value); } }
        public string Detail { get { return detail; } set { Set(ref detail, value); } }
        public string Time { get { return time; } set { Set(ref time, value); } }
        public string ImageSource { get { return imageSource; } set { Set(ref imageSource, value); } }
        public ImageLabelIconMode IconMode { get { return iconMode; } set { Set(ref iconMode, value); } }
        public Color BackgroundColor { get { return backgroundColor; } set { Set(ref backgroundColor, value); } }
        public Color TitleColor { get { return titleColor; } set { Set(ref titleColor, value); } }
        public Color DetailColor { get { return detailColor; } set { Set(ref detailColor, value); } }
        public Color TimeColor { get { return timeColor; } set { Set(ref timeColor, value); } }
        public bool IsSelected { get { return isSelected; } set { Set(ref isSelected, value); } }

        /// <summary>
        /// Shows or hides the row's context-menu button (bound as IsContextMenuIconVisible).
        /// </summary>
        public bool ShowContextMenuIcon
        {
            get { return showContextMenuIcon; }
            set
            {
                // IsContextMenuIconVisible reads this same field, so its change is raised here,
                // only when Set reports a real change. Without this, a view bound to it would not
                // update.
                if (Set(ref showContextMenuIcon, value)) OnPropertyChanged(nameof(IsContextMenuIconVisible));
            }
        }

        public bool IsContextMenuIconVisible { get { return showContextMenuIcon; } }

        public ContextMenuCommand ContextMenuClickCommand { get; private set; }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals handles null. Setting Title from "A" to "A" returns false and
            // raises nothing. Inside the Title setter, propertyName is "Title".
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// A button of a row, always enabled.
        /// </summary>
        public abstract class RowCommand : ICommand
        {
            /// <summary>
            /// CanExecute never changes, so handlers are dropped on add and none are ever called.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public abstract void Execute(object parameter);
        }

        /// <summary>
        /// The row's context-menu button: a tap raises OnClick with the row.
        /// </summary>
        public class ContextMenuCommand : RowCommand
        {
            private readonly ListViewItemModel item;

            public ContextMenuCommand(ListViewItemModel item)
            {
                this.item = item;
            }

            public event Action<ListViewItemModel> OnClick;

            public override void Execute(object parameter)
            {
                // The tap's parameter is ignored; the row is the one given at construction. With
                // no handler attached, nothing happens.
                OnClick?.Invoke(item);
            }
        }
    }
}
