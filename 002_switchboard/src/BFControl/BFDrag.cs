/*
 * Tracks the state of a mouse drag on a canvas and draws the rubber-band selection rectangle. A
 * single Border is created once, then added to, resized in, moved within and removed from
 * whichever Canvas the caller passes. One of the SelRectShow overloads must run before
 * SelRectResize, SelRectTranslate or GetSelRect return meaningful positions. A separate rectangle,
 * held in four doubles, can be shifted as a whole inside the canvas bounds, and any move that
 * would push an edge outside is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace switchboard
{
    class BFDragState
    {
        internal bool IsDragging = false;
        internal bool IsRectSelect = false;
        internal Point startPoint;
        internal AdornerLayer adornerLayer = null;
        internal IBFObject hitLButtonDown = null;
        internal double rectLeft = 0;
        internal double rectTop = 0;
        internal double rectRight = 0;
        internal double rectBottom = 0;
        internal double canvHeight;
        internal double canvWidth;
        internal Border selBorder;
        internal Point selStartPoint;

        /// <summary>
        /// The border is built once and reused. A z-index of 1 draws it above canvas children left
        /// at the default 0, and a fill alpha of 64 out of 255 keeps the items underneath visible.
        /// </summary>
        public BFDragState()
        {
            selBorder = new Border();
            selBorder.BorderBrush = Brushes.LightBlue;
            selBorder.Background = new SolidColorBrush(Color.FromArgb(64, 173, 216, 230)); ;
            selBorder.BorderThickness = new Thickness(1);
            Panel.SetZIndex(selBorder, 1);
        }

        /// <summary>
        /// All four edges are checked before any field changes, so a refused move leaves the
        /// rectangle untouched. For example, rectLeft 10 with vec.X -15 gives -5, so the method
        /// returns false. canvWidth and canvHeight start at zero, so the caller must set them
        /// first.
        /// </summary>
        internal bool RectTranslate(Vector vec)
        {
            if (rectLeft + vec.X < 0)
            {
                return false;
            }
            if (rectTop + vec.Y < 0)
            {
                return false;
            }
            if (rectRight + vec.X > canvWidth)
            {
                return false;
            }
            if (rectBottom + vec.Y > canvHeight)
            {
                return false;
            }
            rectLeft += vec.X;
            rectTop += vec.Y;
            rectRight += vec.X;
            rectBottom += vec.Y;
            return true;
        }

        /// <summary>
        /// The Contains check stops the same border from being added twice, which would throw
        /// because a WPF element can have only one parent.
        /// </summary>
        internal void SelRectShow(Canvas canvas)
        {
            selBorder.Height = rectBottom - rectTop;
            selBorder.Width = rectRight - rectLeft;
            Canvas.SetLeft(selBorder, rectLeft);
            Canvas.SetTop(selBorder, rectTop);
            if (!canvas.Children.Contains(selBorder))
            {
                canvas.Children.Add(selBorder);
            }
        }

        /// <summary>
        /// Starts a new rubber band as a 1x1 box at start and stores start as the anchor that
        /// SelRectResize measures from.
        /// </summary>
        internal void SelRectShow(Canvas canvas, Point start)
        {
            selStartPoint = start;
            selBorder.Height = 1;
            selBorder.Width = 1;
            Canvas.SetLeft(selBorder, start.X);
            Canvas.SetTop(selBorder, start.Y);
            if (!canvas.Children.Contains(selBorder))
            {
                canvas.Children.Add(selBorder);
            }
        }

        /// <summary>
        /// Width and height stay non-negative because the left and top edges are placed at
        /// whichever of anchor and pointer is smaller. For example, anchor (50,40) and pos (20,60)
        /// give left 20, width 30, top 40 and height 20.
        /// </summary>
        internal void SelRectResize(Canvas canvas, Point pos)
        {
            if (selStartPoint.X < pos.X)
            {
                Canvas.SetLeft(selBorder, selStartPoint.X);
                selBorder.Width = pos.X - selStartPoint.X;
            }
            else
            {
                Canvas.SetLeft(selBorder, pos.X);
                selBorder.Width = selStartPoint.X - pos.X;
            }
            if (selStartPoint.Y < pos.Y)
            {
                Canvas.SetTop(selBorder, selStartPoint.Y);
                selBorder.Height = pos.Y - selStartPoint.Y;
            }
            else
            {
                Canvas.SetTop(selBorder, pos.Y);
                selBorder.Height = selStartPoint.Y - pos.Y;
            }
        }

        internal void SelRectHide(Canvas canvas)
        {
            if (canvas.Children.Contains(selBorder))
            {
                canvas.Children.Remove(selBorder);
            }
        }

        /// <summary>
        /// Only writes a coordinate whose value actually changes, so a zero component of vec leaves
        /// that attached property untouched.
        /// </summary>
        internal void SelRectTranslate(Canvas canvas, Vector vec)
        {
            double left = Canvas.GetLeft(selBorder) + vec.X;
            double top = Canvas.GetTop(selBorder) + vec.Y;
            if (left != Canvas.GetLeft(selBorder))
            {
                Canvas.SetLeft(selBorder, left);
            }
            if (top != Canvas.GetTop(selBorder))
            {
                Canvas.SetTop(selBorder, top);
            }
        }

        internal Rect GetSelRect(Canvas canvas)
        {
            Rect r = new Rect()
            {
                Location = new Point(Canvas.GetLeft(selBorder), Canvas.GetTop(selBorder)),
                Size = new Size(selBorder.Width, selBorder.Height)
            };
            return r;
        }

        /// <summary>
        /// The division truncates to whole lines covered. For example, a height of 55 with
        /// lineHeight 20 yields 2.
        /// </summary>
        internal ulong GetSelRectLines(ulong lineHeight)
        {
            double height = Math.Abs(selBorder.Height);
            return (ulong)(height / lineHeight);
        }
    }
}
