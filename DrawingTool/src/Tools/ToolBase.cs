/*
 * Base for drawing tools that a canvas drives by calling its virtual input methods, one for each
 * mouse, keyboard and focus event. Each method sets the event's Handled flag from a matching
 * IsHandle property and raises a matching public event. Subclasses can override the methods while
 * outside code subscribes to the events. Subscriptions go through explicit add and remove
 * accessors that lock a per-event object around the delegate update. Clone makes a shallow copy
 * that shares handlers, locks and the tooltip with the original.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace DrawingTool.Tools;

/// <summary>
/// 工具项目基类
/// </summary>
public abstract class ToolBase:ICloneable
{
    #region 事件
    /// <summary>
    /// Backing delegates for the custom events below. They are protected so derived tools can raise
    /// or inspect them directly.
    /// </summary>
    protected MouseEventHandler mouseMoveHandle;
    protected MouseEventHandler mouseLeaveHandle;
    protected MouseButtonEventHandler mouseDownHandle;
    protected MouseButtonEventHandler mouseUpHandle;
    protected MouseWheelEventHandler mouseWheelHandle;
    protected RoutedEventHandler lostFocusHandle;
    protected KeyEventHandler keyDownHandle;
    protected KeyEventHandler keyUpHandle;
    #endregion

    #region 事件锁
    /// <summary>
    /// One lock per event, so that adding or removing a handler, which reads and rewrites the
    /// delegate field, cannot lose a concurrent update. Raising an event does not take these locks.
    /// </summary>
    private object mouseMoveEventLock = new object();
    private object mouseLeaveEventLock = new object();
    private object mouseDownEventLock = new object();
    private object mouseUpEventLock = new object();
    private object mouseWheelLock = new object();
    private object LostFocusLock = new object();
    private object keyDownEventLock = new object();
    private object keyUpEventLock = new object();
    #endregion

    /// <summary>
    /// Set by derived tools, for example in ToolEllipse's constructor, and exposed through
    /// DescriptionToolTip.
    /// </summary>
    protected ToolTip _descriptionToolTip;

    /// <summary>
    /// 获取当前工具鼠标形态
    /// </summary>
    /// <returns></returns>
    public abstract Cursor GetCursor();

    #region 鼠标相关事件

    #region 鼠标移动触发
    /// <summary>
    /// 当前工具是否处理鼠标移动事件.
    /// true时表示处理。
    /// </summary>
    public bool IsHandleMouseMoveEvents { get; set; }

    /// <summary>
    /// 当鼠标处于本工具使用的范围内移动时触发。
    /// </summary>
    public event MouseEventHandler MouseMoved
    {
        add { lock (mouseMoveEventLock) { mouseMoveHandle += value; } }
        remove { lock (mouseMoveEventLock) { mouseMoveHandle -= value; } }
    }

    /// <summary>
    /// 鼠标移动在当前项目触发。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void MouseMove(object sender, MouseEventArgs e)
    {
        // Handled is set before subscribers run, so a subscriber can still change it. On a
        // tunnelling event such as PreviewMouseMove, true also marks the paired bubbling event
        // handled, because both share the same arguments. The null-conditional call reads the
        // delegate field once.
        e.Handled = IsHandleMouseMoveEvents;
        mouseMoveHandle?.Invoke(sender, e);
    }
    #endregion

    #region 鼠标离开触发
    /// <summary>
    /// 当前工具是否处理鼠标离开事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleMouseLeaveEvents { get; set; }

    /// <summary>
    /// 当鼠标离开本工具使用的范围时触发
    /// </summary>
    public event MouseEventHandler MouseLeaved
    {
        add { lock (mouseLeaveEventLock) { mouseLeaveHandle += value; } }
        remove { lock (mouseLeaveEventLock) { mouseLeaveHandle -= value; } }
    }

    public virtual void MouseLeave(object sender, MouseEventArgs e)
    {
        e.Handled = IsHandleMouseLeaveEvents;
        mouseLeaveHandle?.Invoke(sender, e);
    }
    #endregion

    #region 鼠标按下触发
    /// <summary>
    /// 当前工具是否处理鼠标按下事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleMouseDownEvents { get; set; }
    /// <summary>
    /// 当鼠标按下并且处于本工具使用的范围内时触发
    /// </summary>
    public event MouseButtonEventHandler MouseDowned
    {
        add { lock (mouseDownEventLock) { mouseDownHandle += value; } }
        remove { lock (mouseDownEventLock) { mouseDownHandle -= value; } }
    }

    public virtual void MouseDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = IsHandleMouseDownEvents;
        mouseDownHandle?.Invoke(sender, e);
    }
    #endregion

    #region 鼠标弹起触发
    /// <summary>
    /// 当前工具是否处理鼠标弹起事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleMouseUpEvents { get; set; }
    /// <summary>
    /// 当鼠标弹起并且处于本工具使用的范围内时触发
    /// </summary>
    public event MouseButtonEventHandler MouseUpped
    {
        add { lock (mouseUpEventLock) { mouseUpHandle += value; } }
        remove { lock (mouseUpEventLock) { mouseUpHandle -= value; } }
    }


    public virtual void MouseUp(object sender, MouseButtonEventArgs e)
    {
        e.Handled = IsHandleMouseUpEvents;
        mouseUpHandle?.Invoke(sender, e);
    }
    #endregion

    #region 鼠标滚轮时触发
    /// <summary>
    /// 当前工具是否处理鼠标滚轮事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleMouseWheelEvents { get; set; }

    /// <summary>
    /// 当鼠标滚轮滚动并且处于本工具使用的范围内时触发
    /// </summary>
    public event MouseWheelEventHandler MouseWheeled
    {
        add { lock (mouseWheelLock) { mouseWheelHandle += value; } }
        remove { lock (mouseWheelLock) { mouseWheelHandle -= value; } }
    }

    public virtual void MouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = IsHandleMouseWheelEvents;
        mouseWheelHandle?.Invoke(sender, e);
    }
    #endregion

    #region 失去焦点时触发
    /// <summary>
    /// 当前工具是否处理失去焦点事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleLostFocusEventes { get; set; }

    /// <summary>
    /// 当画布失去焦点时触发
    /// </summary>
    public event RoutedEventHandler LostFocus
    {
        add { lock (LostFocusLock) { lostFocusHandle += value; } }
        remove { lock (LostFocusLock) { lostFocusHandle -= value; } }
    }

    public virtual void LostedFocus(object sender, RoutedEventArgs e)
    {
        e.Handled = IsHandleLostFocusEventes;
        lostFocusHandle?.Invoke(sender, e);
    }

    #endregion

    #endregion

    #region 键盘相关事件

    #region 键盘按键按住时触发
    /// <summary>
    /// 当前工具是否处理按键按下事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleKeyDownEvents { get; set; }

    /// <summary>
    /// 当画布获取键盘焦点是按钮按下时触发。
    /// </summary>
    public event KeyEventHandler KeyDowned
    {
        add { lock (keyDownEventLock) { keyDownHandle += value; } }
        remove { lock (keyDownEventLock) { keyDownHandle -= value; } }
    }

    public virtual void KeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = IsHandleKeyDownEvents;
        keyDownHandle?.Invoke(sender, e);
    }
    #endregion

    #region 键盘按键按键抬起时触发
    /// <summary>
    /// 当前工具是否处理按键抬起事件。
    /// true时表示处理。
    /// </summary>
    public bool IsHandleKeyUpEvents { get; set; }

    /// <summary>
    /// 当画布获取键盘焦点是按钮抬起时触发。
    /// </summary>
    public event KeyEventHandler KeyUped
    {
        add { lock (keyUpEventLock) { keyUpHandle += value; } }
        remove { lock (keyUpEventLock) { keyUpHandle -= value; } }
    }

    public virtual void KeyUp(object sender, KeyEventArgs e)
    {
        // Unlike the other methods, subscribers run before Handled is set here.
        // IsHandleKeyUpEvents therefore always overrides whatever a subscriber assigned to
        // Handled.
        keyUpHandle?.Invoke(sender, e);
        e.Handled = IsHandleKeyUpEvents;
    }

    #endregion

    #endregion

    #region 克隆
    public ToolBase Clone()
    {
        // A typed public wrapper over the explicit ICloneable implementation, so callers get a
        // ToolBase without casting.
        return (ToolBase)((ICloneable)this).Clone();
    }

    object ICloneable.Clone()
    {
        // MemberwiseClone copies fields by reference. The clone starts with the same subscribers
        // on every event, shares the lock objects and the tooltip, and keeps the flag values.
        // Later subscriptions on either instance don't affect the other, because += stores a new
        // delegate in that instance's field.
        return this.MemberwiseClone();
    }

    #endregion

    /// <summary>
    /// 获取当前工具使用的描述工具提示
    /// </summary>
    public ToolTip DescriptionToolTip { get { return _descriptionToolTip; } }
}
