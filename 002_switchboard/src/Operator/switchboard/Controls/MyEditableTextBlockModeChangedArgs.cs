/*
 * Defines the arguments MyEditableTextBlockControl raises when its edit mode changes or Enter is
 * pressed, and registers the bubbling routed event they travel on. The add and remove methods let
 * a screen attach a handler on any container above the text blocks.
 */
using System.Windows;

namespace switchboard
{
    /// <summary>
    /// Raised by MyEditableTextBlockControl when its edit mode changes or Enter is pressed.
    /// </summary>
    public class MyEditableTextBlockModeChangedArgs : RoutedEventArgs
    {
        public enum MyEditableTextBlockMode { EnterPressed, Editing, NonEditing }

        public string name;
        public MyEditableTextBlockMode modeEvent;
        public string curText;
        public string savText;

        public MyEditableTextBlockModeChangedArgs(string name, MyEditableTextBlockMode mode)
        {
            this.name = name;
            this.modeEvent = mode;
        }

        /// <summary>
        /// the two-argument form leaves curText and savText null, so handlers must allow for that.
        /// </summary>
        public MyEditableTextBlockModeChangedArgs(string name, MyEditableTextBlockMode mode, string curText, string savText)
            : this(name, mode)
        {
            this.curText = curText;
            this.savText = savText;
        }
    }

    public static class MyEditableTextBlockEvents
    {
        /// <summary>
        /// Bubble: raised on the text block, the event goes up the element tree to each ancestor
        /// that has a handler, until one sets Handled.
        /// </summary>
        public static readonly RoutedEvent MyEditableTextBlockModeEvent = EventManager.RegisterRoutedEvent("MyEditableTextBlockMode",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyEditableTextBlockEvents));

        // attached in XAML by the screens that hold the text blocks (MyEditableTextBlockEvents.MyEditableTextBlockMode)
        public static void AddMyEditableTextBlockModeHandler(DependencyObject d, RoutedEventHandler handler)
        {
            ((UIElement)d).AddHandler(MyEditableTextBlockModeEvent, handler);
        }

        /// <summary>
        /// like the add method, it casts d to UIElement, so any other DependencyObject throws
        /// InvalidCastException.
        /// </summary>
        public static void RemoveMyEditableTextBlockModeHandler(DependencyObject d, RoutedEventHandler handler)
        {
            ((UIElement)d).RemoveHandler(MyEditableTextBlockModeEvent, handler);
        }
    }
}
