/*
 * Contract for list items that expose a readable and writable selection flag.
 */
namespace TurboVUiForms {
    public interface ISelectableListViewItem {
        bool IsSelected { get; set; }
    }
}
