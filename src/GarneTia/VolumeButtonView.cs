/*
 * A circular volume control for an Android screen. It draws either a rotating wheel or a filled
 * arc, turns drag gestures around its centre into volume changes, and sends them to the master
 * device through TA_Net_API on a background thread. Volume updates from the device flow back
 * through HandleDataVolumeChanged, which updates Value and angle for the next redraw. Arc mode is
 * used when the device reports a nonzero MAX_LEVEL, and it sends the absolute Value. When ValueMax
 * is 0, wheel mode sends step commands instead. The newValue flag and the thread field are shared
 * between the UI thread and the sender thread.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Widget;
using Android.App;
using System.Threading;
using TELLAVEL;

namespace GarneTia
{
    /// <summary>
    /// In arc mode angle is kept equal to Value. In wheel mode it counts the net number of plus and
    /// minus steps, and each step rotates the wheel by 5 degrees.
    /// </summary>
    class VolumeButtonView : View
    {
        Activity _context;
        public float angle = 0;
        public float lastAngle = 0;
        float steps;
        public bool Hidden = false;
        public float Value, ValueMax, ValueMin;
        /// <summary>
        /// Degrees of arc or wheel rotation per unit of angle. Arc mode spreads the value range
        /// over 270 degrees: with ValueMax 60 and ValueMin 0 that is 4.5 degrees, so Value 20
        /// sweeps 90 degrees. Wheel mode uses a fixed 5 degrees.
        /// </summary>
        float step
        {
            get
            {
                if (ValueMax != 0)
                {
                    return 270f / (ValueMax - ValueMin);
                }
                else
                {
                    return 5;
                }
            }
        }
        /// <summary>
        /// Centre and size of the drawing area, read from the first canvas clip bounds in OnDraw.
        /// CalculateMouseAngle and DrawBar use them, so touches before the first draw are measured
        /// from the origin.
        /// </summary>
        int CenterX = 0, CenterY = 0, MaxX = 0, MaxY = 0;
        public bool BitmapsScaled = false;
        /// <summary>
        /// The step command that VolumeThread sends in wheel mode. TouchesMoved sets it to plus or
        /// minus just before it signals the sender.
        /// </summary>
        TA_CMD CMD = TA_CMD.CMD_VOLPL;
        /// <summary>
        /// Shared between the touch handler and the sender thread: set when a change is waiting to
        /// be sent, cleared by the sender before sending, so a change made during a send is sent
        /// next. While it is set, incoming volume updates from the device are ignored.
        /// </summary>
        volatile bool newValue = false;
        Thread thread = null;
        Android.Graphics.Bitmap Wheel, BackgroundImage, BackgroundImage1;
        public bool vol_is_touch = false;
        /// <summary>
        /// The activity cast is needed for RunOnUiThread; a context that is not an Activity fails
        /// here.
        /// </summary>
        public VolumeButtonView(Context context) : base(context)
        {
            _context = (Activity)context;
            Wheel = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.wheel);
            BackgroundImage = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.background);
            BackgroundImage1 = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.background11);
            // The second decoding replaces the first with unscaled ARGB_8888 bitmaps. InScaled
            // false skips density scaling, so the bitmaps keep their pixel size until OnDraw or
            // AddWheel scales them to the layout.
            Android.Graphics.BitmapFactory.Options BitmapOption = new Android.Graphics.BitmapFactory.Options();
            BitmapOption.InScaled = false;
            BitmapOption.InDither = false;
            BitmapOption.InPreferredConfig = Android.Graphics.Bitmap.Config.Argb8888;
            Wheel = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.wheel, BitmapOption);
            BackgroundImage = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.background, BitmapOption);
            BackgroundImage1 = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.background11, BitmapOption);
            // Subscribes to device volume updates and seeds Value and ValueMax from the master's
            // current state. With zone control on, the level of the active zone is used, and a
            // zone outside 1 to 4 leaves Value at 0. Without zone control, zone 1 is used.
            if (TA_Net_API.net_api != null)
            {
                TA_Net_API.net_api.DataVolumeChanged += HandleDataVolumeChanged;
                if (TA_Net_API.net_api.master != null)
                {
                    if (TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if (TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl)
                        {
                            ValueMax = TA_Net_API.net_api.master.Volume.MAX_LEVEL;
                            switch (TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                            {
                                case 1:
                                    Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1;
                                    break;
                                case 2:
                                    Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2;
                                    break;
                                case 3:
                                    Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3;
                                    break;
                                case 4:
                                    Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4;
                                    break;
                            }
                        }
                        else
                        {
                            Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1;
                            ValueMax = TA_Net_API.net_api.master.Volume.MAX_LEVEL;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scales the wheel to a square as wide as the volume container, and the backgrounds to 100
        /// by 100. CreateScaledBitmap rejects a size of 0, so an unmeasured container gets 1 by 1
        /// placeholders instead.
        /// </summary>
        public void AddWheel(MainEngine me)
        {
            if (me.ucSidebarPlayer.linVolume.Width == 0)
            {
                Wheel = Android.Graphics.Bitmap.CreateScaledBitmap(Wheel, 1, 1, false);
                BackgroundImage = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage, 1, 1, false);
                BackgroundImage1 = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage1, 1, 1, false);
            }
            else
            { 
            Wheel = Android.Graphics.Bitmap.CreateScaledBitmap(Wheel, me.ucSidebarPlayer.linVolume.Width, me.ucSidebarPlayer.linVolume.Width, false);
                BackgroundImage = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage, 100, 100, false);
                BackgroundImage1 = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage1, 100, 100, false);
            }
        }
        /// <summary>
        /// Applies a volume update from the device only when it comes from the master, no touch is
        /// active, and no local change is waiting to be sent. This keeps the device's echo of an
        /// older level from pulling the control back during a drag.
        /// </summary>
        private void HandleDataVolumeChanged(int DeviceIndex, bool newDevice, bool masterID, int newStatus)
        {
            if (masterID == true && MainActivity.touched == false && newValue == false)
            {
                if (TA_Net_API.net_api.master != null)
                {
                    WriteInLogFile("Vol :\t\t\t", "HandleDataVolumeChanged :\t" + newStatus);
                    ValueMax = TA_Net_API.net_api.master.Volume.MAX_LEVEL;
                    // A MAX_LEVEL of 0 leaves the control unchanged, since the arc scale in step
                    // would have no range.
                    if (ValueMax != 0)
                    {
                        // Only volume or device-status updates carry a level to show; other status
                        // kinds are ignored.
                        if (newStatus == ta_source.MS_Volume ||
                            newStatus == ta_source.MS_DeviceStatus)
                        {
                            if (TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl)
                            {
                                switch (TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                                {
                                    case 1:
                                        lastAngle = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1;
                                        Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1;
                                        break;
                                    case 2:
                                        lastAngle = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2;
                                        Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2;
                                        break;
                                    case 3:
                                        lastAngle = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3;
                                        Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3;
                                        break;
                                    case 4:
                                        lastAngle = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4;
                                        Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4;
                                        break;
                                }
                            }
                            else
                            {
                                Value = TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1;
                            }
                            // Keeps angle equal to Value, which is how arc mode holds them, so the
                            // next draw shows the device's level.
                            angle = Value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Invalidate must run on the UI thread, so this posts it there and can be called from the
        /// network callback or any other thread.
        /// </summary>
        public void DrawNew(int coming_from)
        {
            _context.RunOnUiThread(() => 
            {
                Invalidate();
            }
            );
        }
        protected override void OnDraw(Canvas canvas)
        {
            // Bitmaps are scaled once, on the first draw where the sidebar area has been measured;
            // BitmapsScaled stops repeated rescaling.
            if (BitmapsScaled == false)
            {
                MainEngine me = MainEngine.Instance;
                float height = me.ucSidebarPlayer.linVolume.MeasuredHeight;
                float width = me.ucSidebarPlayer.linVolume.MeasuredWidth;

                if (width != 0.0f && height != 0.0f)
                {
                    if (me.ucSidebarPlayer.linVolume.Width == 0)
                    {
                        Wheel = Android.Graphics.Bitmap.CreateScaledBitmap(Wheel, 1, 1, false);
                        BackgroundImage = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage, 1, 1, false);
                        BackgroundImage1 = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage1, 1, 1, false);
                    }
                    else
                    {
                        Wheel = Android.Graphics.Bitmap.CreateScaledBitmap(Wheel, (int)width, (int)height, true);
                        BackgroundImage = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage, (int)width, (int)height, false);
                        BackgroundImage1 = Android.Graphics.Bitmap.CreateScaledBitmap(BackgroundImage1, (int)width, (int)height, false);
                    }
                    BitmapsScaled = true;
                }
            }
            // Each of these cached values is read again only while it is still 0, so a view of
            // zero size would read them again on every draw.
            if (CenterX == 0 || CenterY == 0)
            {

                CenterX = canvas.ClipBounds.CenterX();
                CenterY = canvas.ClipBounds.CenterY();
            }
            if (MaxX == 0 || MaxY == 0)
            {
                MaxX = canvas.ClipBounds.Width();
                MaxY = canvas.ClipBounds.Height();
            }

            // Arc mode draws the filled arc and lays the overlay image over it. Wheel mode rotates
            // the canvas about the centre, draws the wheel, turns the canvas back, and draws the
            // background unrotated on top.
            if (ValueMax != 0)
            {
                DrawBar(canvas);
                
                canvas.DrawBitmap(BackgroundImage1, 0, 0, new Android.Graphics.Paint() { Color = Color.Blue });
            }
            else
            {
                canvas.Rotate(angle * step, CenterX, CenterY);
                canvas.DrawBitmap(Wheel, 0, 0, new Android.Graphics.Paint() { Color = Color.Blue });
                canvas.Rotate((angle * step) * -1, CenterX, CenterY);
                canvas.DrawBitmap(BackgroundImage, 0, 0, new Android.Graphics.Paint() { Color = Color.Blue });
            }
        }

        /// <summary>
        /// Android measures arc angles clockwise from three o'clock, so 135 starts at the lower
        /// left. A full 270-degree sweep ends at 45, the lower right, which leaves a gap at the
        /// bottom. The oval is inset 5 pixels at the top and left and 10 at the right and bottom.
        /// </summary>
        void DrawBar(Android.Graphics.Canvas _canvas)
        {
            var sweep = angle * step;
            _canvas.DrawArc(new RectF(0+5, 0+5, (float)(MaxX - 10), (float)(MaxY - 10)), 135, sweep, true, new Android.Graphics.Paint() {Color = Color.ParseColor("#3366CC") });
        }
        /// <summary>
        /// Mask strips the pointer index bits so the action can be compared with the plain action
        /// values. Returning true keeps the following Move and Up events coming to this view. Down
        /// records the starting angle so the first move has a baseline to compare with.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            float X = e.GetX();
            float Y = e.GetY();
            switch ((e.Action) & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    vol_is_touch = true;

                    lastAngle = CalculateMouseAngle(new PointF(X, Y));
                    // touched is a static flag on MainActivity, and HandleDataVolumeChanged checks
                    // it to ignore device updates while a finger is down.
                    MainActivity.touched = true;
                    break;
                case MotionEventActions.Up:
                    vol_is_touch = false;
                    MainActivity.touched = false;
                    break;
                case MotionEventActions.Move:
                    MainActivity.touched = true;
                    MainActivity.touchcount = 0;
                    // Moves are handled on the UI thread one at a time in the order they come, so
                    // they do not race over the drag state or start two sender threads; X and Y are
                    // copied into locals so the callback does not read the event after it is recycled.
                    _context.RunOnUiThread(() =>
                    {
                        TouchesMoved(new PointF(X, Y));
                    }
                    );
                    break;
            }
            return true;
        }
        /// <summary>
        /// Turns the change in touch angle, in radians, into volume steps. Changes between 0 and 1
        /// radian, clockwise on screen because Y grows downward, add to steps, and changes between
        /// 0 and minus 1 subtract from it. Larger jumps are ignored, for example crossing the plus
        /// or minus pi seam of Atan2. A step is taken once steps passes 0.2 radian. For example,
        /// lastAngle 0.10 and a touch at 0.25 adds 0.15; a next touch at 0.35 adds 0.10, which
        /// makes 0.25, so one step is taken and steps goes back to 0.
        /// </summary>
        public void TouchesMoved(PointF point)
        {
            if (CalculateMouseAngle(point) - lastAngle > 0 && CalculateMouseAngle(point) - lastAngle <= 1)
            {
                steps += CalculateMouseAngle(point) - lastAngle;
                if (steps > 0.2f)
                {
                    // Wheel mode has no known range, so it only records the direction in CMD and
                    // counts angle for drawing.
                    if (ValueMax == 0)
                    {
                        CMD = TA_CMD.CMD_VOLPL;
                        angle += 1;
                        // Starts a sender thread if none exists or the last one has finished. If
                        // one is still running, setting newValue makes its loop send once more.
                        // newValue is set before Start so the new thread's loop runs at least
                        // once.
                        if (thread == null)
                        {
                            thread = new Thread(VolumeThread);
                            thread.IsBackground = true;
                            newValue = true;
                            thread.Start();
                        }
                        else if (thread.IsAlive == false)
                        {
                            thread = new Thread(VolumeThread);
                            thread.IsBackground = true;
                            newValue = true;
                            
                            
                            if (thread.ThreadState != ThreadState.Running)
                            {
                                thread.Start();
                            }
                        }
                        else
                        {
                            newValue = true;
                        }
                    }
                    else
                    {
                        // Arc mode changes Value by one within the range and leaves it unchanged
                        // at the limit, and in that case nothing is sent.
                        if (Value < ValueMax)
                        {
                            Value += 1;
                            angle = Value;

                            if (thread == null)
                            {
                                thread = new Thread(VolumeValueThread);
                                thread.IsBackground = true;
                                newValue = true;
                                thread.Start();
                            }
                            else if (thread.IsAlive == false)
                            {
                                thread = new Thread(VolumeValueThread);
                                thread.IsBackground = true;
                                newValue = true;
                                
                                
                                if (thread.ThreadState != ThreadState.Running)
                                {
                                    thread.Start();
                                }
                            }
                            else
                            {
                                newValue = true;
                            }
                        }
                    }
                    steps = 0;
                }
            }
            else if (CalculateMouseAngle(point) - lastAngle < 0 && CalculateMouseAngle(point) - lastAngle >= -1)
            {
                steps = steps + (CalculateMouseAngle(point) - lastAngle);
                if (steps < -0.2f)
                {
                    // The mirror of the clockwise branch: a minus step in wheel mode, or one unit
                    // down to ValueMin in arc mode, with the same start-or-signal handling of the
                    // sender thread.
                    if (ValueMax == 0)
                    {
                        angle = angle - 1;
                        CMD = TA_CMD.CMD_VOLMI;
                        if (thread == null)
                        {
                            thread = new Thread(VolumeThread);
                            thread.IsBackground = true;
                            newValue = true;
                            thread.Start();
                        }
                        else if (thread.IsAlive == false)
                        {
                            thread.Abort();
                            thread = new Thread(VolumeThread);
                            thread.IsBackground = true;
                            newValue = true;
                            
                            if (thread.ThreadState != ThreadState.Running)
                            {
                                thread.Start();
                            }
                        }
                        else
                        {
                            newValue = true;
                        }
                    }
                    else
                    {
                        if (Value > ValueMin)
                        {
                            Value -= 1;
                            angle = Value;
                            if (thread == null)
                            {
                                thread = new Thread(VolumeValueThread);
                                thread.IsBackground = true;
                                newValue = true;
                                thread.Start();
                            }
                            else if (thread.IsAlive == false)
                            {
                                thread.Abort();
                                thread = new Thread(VolumeValueThread);
                                thread.IsBackground = true;
                                newValue = true;
                                
                                if (thread.ThreadState != ThreadState.Running)
                                {
                                    thread.Start();
                                }
                            }
                            else
                            {
                                newValue = true;
                            }
                        }
                    }
                    steps = 0;
                }
            }
            // The redraw goes through the thread pool and then back to the UI thread, so it runs
            // after the current touch handling finishes rather than inside it.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((o) =>
            {
                _context.RunOnUiThread(() =>
                {
                    Invalidate();
                }
                );
            })
            );
            // The baseline moves on every move, even when the change was ignored, so a jump across
            // the seam only resets the reference and does not change the volume.
            lastAngle = CalculateMouseAngle(point);
        }
        /// <summary>
        /// Returns the angle of the point around the view's centre in radians, from minus pi to pi,
        /// using the cached size from OnDraw.
        /// </summary>
        float CalculateMouseAngle(PointF aPtInView)
        {
            //The Math.Atan2 method takes two parameters: the Y axis point first, then the X axis point
            //The X & Y points are taken from the centre of the view
            var xValue = MaxX / 2;
            var yValue = MaxY / 2;

            return (float)System.Math.Atan2(aPtInView.Y - yValue, aPtInView.X - xValue);
        }
        /// <summary>
        /// Sends step commands until no new change is pending. newValue is cleared before each
        /// send, so a change made during the send or the 50 ms pause sets it again and the loop
        /// sends once more. The pause limits how often commands go out.
        /// </summary>
        void VolumeThread()
        {
            while (newValue == true)
            {
                if (TA_Net_API.net_api != null)
                {
                    newValue = false;
                    TA_Net_API.net_api.SendCmdToMaster(CMD);
                    Thread.Sleep(50);
                }
            }
        }
        /// <summary>
        /// Sends the absolute level in arc mode. Value is read when the send happens, so several
        /// changes during the 100 ms pause are sent as one message with the latest value, cast to a
        /// byte.
        /// </summary>
        void VolumeValueThread()
        {
            while (newValue == true)
            {
                newValue = false;
                TA_Net_API.net_api.SendVolume((byte)Value);
                Thread.Sleep(100);
            }
        }
        void WriteInLogFile(string routine, string message)
        {
        }
    }
}
