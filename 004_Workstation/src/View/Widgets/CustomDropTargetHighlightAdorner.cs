/*
 * Draws a drop highlight for the drag-and-drop library: a half-transparent filled, rounded
 * rectangle with a thin border over the item under the pointer. It draws nothing when the drop has
 * no target item.
 */
using System.Windows;
using System.Windows.Media;

namespace Workstation.View.Widgets
{
    using GongSolutions.Wpf.DragDrop;

    /// <summary>
    /// An adorner providing a drop target highlight.
    /// </summary>
    public class CustomDropTargetHighlightAdorner : DropTargetAdorner
    {
        private SolidColorBrush highlightBrush;
        private Pen borderPen;

        public CustomDropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
            highlightBrush = new BrushConverter().ConvertFrom("#E5EEF7") as SolidColorBrush;
            borderPen = new Pen(new BrushConverter().ConvertFrom("#79B2EE") as SolidColorBrush, 0.2);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var targetItemContainer = this.DropInfo.VisualTargetItem;

            if (targetItemContainer != null)
            {
                // The rectangle starts at the item container's origin, moved into the adorned
                // element's coordinates. Its size is the container's descendant bounds, so it
                // covers all of the container's visuals.
                var adornedElementRect = new Rect(targetItemContainer.TranslatePoint(default(Point), this.AdornedElement), VisualTreeHelper.GetDescendantBounds(targetItemContainer).Size);

                this.highlightBrush.Opacity = 0.5;

                drawingContext.DrawRoundedRectangle(this.highlightBrush, this.borderPen, adornedElementRect, 2, 2);
            }
        }
    }
}
