/*
 * Extension methods that remove or reorder the arrows and boxes on a DrawingCanvas. Removing an
 * arrow also removes its dtStart, dtEnd, dtMove and dtDelete elements from Children. The bulk
 * operations walk Children from the end, so removals and re-additions do not disturb the indices
 * still to visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DrawingLib
{
    public static class DrawingCanvasExtension
    {
        //delete one arrow
        public static void DeleteArrow(this DrawingCanvas canvas, InformationArrow arrow)
        {
            // A null canvas or arrow does nothing, and each helper element is removed only if it
            // is present, so an arrow without thumbs is handled too.
            if (canvas != null && arrow != null)
            {
                if (arrow.dtStart != null && canvas.Children.Contains(arrow.dtStart))
                {
                    canvas.Children.Remove(arrow.dtStart);
                }
                if (arrow.dtEnd != null && canvas.Children.Contains(arrow.dtEnd))
                {
                    canvas.Children.Remove(arrow.dtEnd);
                }
                if (arrow.dtMove != null && canvas.Children.Contains(arrow.dtMove))
                {
                    canvas.Children.Remove(arrow.dtMove);
                }
                if (arrow.dtDelete != null && canvas.Children.Contains(arrow.dtDelete))
                {
                    canvas.Children.Remove(arrow.dtDelete);
                }
                canvas.Children.Remove(arrow);
            }
            
        }
        public static void DeleteInfos(this DrawingCanvas canvas, bool filter)
        {
            if (canvas != null)
            {
                // Walks backwards so removing child i leaves the lower, unvisited indices
                // unchanged. With filter true only selected items are deleted; with false
                // everything is.
                for (int i = canvas.Children.Count - 1; i >= 0; --i)
                {
                    if (canvas.Children[i] is InformationArrow)
                    {
                        if ((canvas.Children[i] as InformationArrow).IsSelected || (!filter))
                        {
                            DeleteArrow(canvas, (InformationArrow)canvas.Children[i]);
                        }
                    }
                    else if (canvas.Children[i] is InformationBase)
                    {
                        if ((canvas.Children[i] as InformationBase).IsSelected || (!filter))
                        {
							// Boxes raise OnDeleteRect before removal, as closing a box does;
							// arrows raise no event.
							canvas.DeleteRect(canvas.Children[i]);
							canvas.Children.Remove((InformationBase)canvas.Children[i]);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// To bring objects selected to the front.
        /// </summary>
        /// <param name="canvas"></param>
        public static void BringToFront(this DrawingCanvas canvas)
        {
            if (canvas != null)
            {
                // Moving an item to the end puts it above the others, because Canvas draws later
                // children on top when ZIndex is equal. Moved items land past i and are not
                // revisited, and several selected items end up reversed: children A, B, C all
                // selected become C, B, A.
                for (int i = canvas.Children.Count - 1; i >= 0; --i)
                {
                    if (canvas.Children[i] is InformationArrow)
                    {
                        InformationArrow temp = canvas.Children[i] as InformationArrow;
                        if (temp.IsSelected)
                        {
                            // Arrows go through DeleteArrow and AddArrow, so their helper elements
                            // are re-added above the other children as well.
                            DeleteArrow(canvas, temp);
                            canvas.AddArrow(temp);
                        }

                    }
                    else if (canvas.Children[i] is InformationBase)
                    {
                        InformationBase temp = canvas.Children[i] as InformationBase;
                        if (temp.IsSelected)
                        {
                            canvas.Children.Remove(canvas.Children[i]);
                            canvas.Children.Add(temp);
                        }
                    }
                }

            }
        }
    }

}
