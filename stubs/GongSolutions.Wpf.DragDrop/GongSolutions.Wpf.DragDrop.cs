// Stand-in for GongSolutions.Wpf.DragDrop, the drag-and-drop library of Workstation (not served).
// It holds only what CustomDropTargetHighlightAdorner uses: an adorner over the drop target that
// knows the drop and redraws with it, and the drop's visual target item.
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo
    {
        /// <summary>The item container under the mouse, or null over empty space.</summary>
        public UIElement VisualTargetItem { get; set; }
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
            AdornerLayer.GetAdornerLayer(adornedElement)?.Add(this);
        }

        public DropInfo DropInfo { get; set; }
    }
}
