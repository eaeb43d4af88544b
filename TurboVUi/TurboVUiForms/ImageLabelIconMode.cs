/*
 * Two display modes, Icon and ActivityIndicator, passed to ListViewItemModel by TestFormA.
 */
namespace TurboVUiForms {
    public enum ImageLabelIconMode { Icon, ActivityIndicator }
}
