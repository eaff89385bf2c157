/*
 * Two zero-size WPF helpers that drive a 3D scene found by name in their parent's name scope.
 * zCameraController turns dependency-property changes into camera moves and model scaling.
 * Rotation values are kept as totals, and each change orbits the camera named PersCam around the
 * origin by the difference from the last applied totals. Zoom sets a uniform scale on the
 * ScaleTransform3D named ScaleX. The camera and scale are looked up only on Loaded, so changes
 * made earlier are held and applied then. AnimationControl flashes four materials named after its
 * own Name while its AlarmTrigger property is true, restarting the flash from a one-second
 * DispatcherTimer until the alarm is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;


namespace WpfControlLibrary1
{
    public class zCameraController : Grid
    {
        /// <summary>
        /// Null until Loaded finds PersCam; Rotate and Translate throw before then, and zSpin
        /// swallows that.
        /// </summary>
        private PerspectiveCamera Camera;
        /// <summary>
        /// The default is 0 until the constructor sets 1. A coerce result of UnsetValue discards
        /// the incoming value and leaves the previous one in place.
        /// </summary>
        public static readonly DependencyProperty _ZoomProp = DependencyProperty.Register("_ZoomProp",
           typeof(double), typeof(zCameraController), new FrameworkPropertyMetadata(0.0,
            new PropertyChangedCallback(OnControllerPropertyChanged),
            new CoerceValueCallback((d, value) => (double)value > 0 ? value : DependencyProperty.UnsetValue)));

        /// <summary>
        /// Rotation is a running total, not an increment: zSpin turns the camera by the change
        /// since the last applied value, at -5 degrees per unit.
        /// </summary>
        public static readonly DependencyProperty _RotateXProp = DependencyProperty.Register("_RotateXProp",
typeof(double), typeof(zCameraController), new FrameworkPropertyMetadata(
 new PropertyChangedCallback(OnControllerPropertyChanged)));
        /// <summary>
        /// Null until tryGetScale finds ScaleX; tZoom writes the zoom into it.
        /// </summary>
        private ScaleTransform3D scaler = null;
        public static readonly DependencyProperty _RotateYProp = DependencyProperty.Register("_RotateYProp",
typeof(double), typeof(zCameraController), new FrameworkPropertyMetadata(
 new PropertyChangedCallback(OnControllerPropertyChanged)));
        /// <summary>
        /// Each property change appends lines to this file through CreateLogEntry.
        /// </summary>
        private static string strLogPath = @"C:\Users\Public\Documents\CamCon.txt";
        /// <summary>
        /// Rotation totals last applied to the camera; zSpin subtracts these to get the increment.
        /// </summary>
        double oldX = 0;
        double oldY = 0;
        /// <summary>
        /// Pivot for Translate; it starts at the origin and stays there, because Translate
        /// subtracts a zero vector from it.
        /// </summary>
        Point3D target = new Point3D(0, 0, 0);
        object mylock = new object();


        public zCameraController()
        {
            try
            {

                // Zero size, so the controller takes no layout space and only drives other
                // elements.
                Height = 0;
                Width = 0;
                // Fires the change callback while scaler is still null; tZoom's failure is
                // swallowed, and tryGetScale applies the zoom on Loaded.
                _Zoom = 1;
                Unloaded += new RoutedEventHandler(zCameraController_Unloaded);
                Loaded += new RoutedEventHandler(zCameraController_Loaded);
            }
            catch
            {
            }

        }

        private void zCameraController_Unloaded(object sender, RoutedEventArgs e)
        {
            UnregisterName("camx");
        }

        private void zCameraController_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The lookups use the logical parent, so the names must be in a name scope
                // reachable from the element that directly contains this controller.
                FrameworkElement _Parent = (FrameworkElement)this.Parent;
                if (_Parent != null)
                {

                    // A missing name gives null and leaves Camera unset; an element of another
                    // type makes the cast throw, the catch swallows it, and tryGetScale is then
                    // skipped too.
                    PerspectiveCamera foundCamera = (PerspectiveCamera)(_Parent.FindName("PersCam"));
                    if (foundCamera != null)
                    {
                        Camera = foundCamera;
                        // A rotation set before the camera was found is applied now.
                        if (_RotateX != oldX || _RotateY != oldY)
                        {
                            zSpin();
                        }
                    }
                    // Runs even when no camera was found, so zoom works on its own.
                    tryGetScale();
                }
            }
            catch { }
        }

        public void tryGetScale()
        {
            try
            {
                FrameworkElement _Parent = (FrameworkElement)this.Parent;
                // If ScaleX is missing, scaler becomes null and every later tZoom call fails
                // silently.
                scaler = (ScaleTransform3D)_Parent.FindName("ScaleX");
                tZoom();
            }
            catch { }
        }
        public double _RotateX
        {
            get { return (double)GetValue(_RotateXProp); }
            set { SetValue(_RotateXProp, value); }
        }
        public double _Zoom
        {
            get { return (double)GetValue(_ZoomProp); }
            set
            {
                // Values of 0 or less never reach the dependency property, so the scale never
                // collapses or flips. The coerce callback rejects them when a binding writes the
                // property directly.
                if (value > 0)
                {
                    SetValue(_ZoomProp, value);
                }
            }
        }
        public double _RotateY
        {
            get { return (double)GetValue(_RotateYProp); }
            set { SetValue(_RotateYProp, value); }
        }
        void zSpin()
        {
            try
            {
                // Example: with oldX at 0, setting _RotateX to 3 gives xDif 3, which Rotate turns
                // into -15 degrees about the up direction; a later value of 4 adds only -5
                // degrees.
                double xDif = _RotateX - oldX;
                double yDif = _RotateY - oldY;
                var vector = new Vector(xDif, yDif);
                var point = new Point3D(0, 0, 0);
                Rotate(vector, point);
                // Updated only once the camera has turned, so a change made before it was found
                // is not lost.
                oldX = _RotateX;
                oldY = _RotateY;
            }
            catch { }
        }
        public void Translate(Vector delta)
        {
            // Orbits the camera around the stored target exactly as Rotate does around a given
            // point, keeping it aimed there; right is zero, so t equals target.
            Vector3D right = new Vector3D(0, 0, 0);
            Vector3D lookdir = target - Camera.Position;
            Vector3D yawAxis = Camera.UpDirection;
            Vector3D lookdir2 = Camera.LookDirection;
            lookdir2.Normalize();

            Vector3D pitchAxis = Vector3D.CrossProduct(lookdir2, Camera.UpDirection);
            pitchAxis.Normalize();

            // -0.5 × 10 gives -5 degrees per unit of delta; the WPF Quaternion constructor takes
            // its angle in degrees.
            double trans = -0.5;
            trans *= 10;
            Quaternion rot1 = new Quaternion(yawAxis, trans * delta.X);
            Quaternion rot2 = new Quaternion(pitchAxis, trans * delta.Y);
            Quaternion rot = rot1 * rot2;
            Matrix3D mat = new Matrix3D();
            mat.Rotate(rot);
            Vector3D lu = mat.Transform(Camera.UpDirection);
            Vector3D r = mat.Transform(right);
            Vector3D l = mat.Transform(lookdir);
            Point3D t = target - r;
            Point3D p = target - l;

            Camera.LookDirection = t - p;
            Camera.Position = p;
            Camera.UpDirection = lu;
            target = t;
        }

        /// <summary>
        /// Rotate( vector, point )
        /// </summary>
        /// <param name="delta">                    A vector</param>
        /// <param name="rotateAround">A point</param>
        public void Rotate(Vector delta, Point3D rotateAround)
        {
            Vector3D right = new Vector3D(0, 0, 0);
            // This is the vector from the camera to the pivot. Rotating it and subtracting it from
            // the pivot keeps the camera at the same distance. The new LookDirection, targetx -
            // pos, equals the rotated vector, so the camera still faces the pivot.
            Vector3D position = rotateAround - Camera.Position;
            Vector3D yawAxis = Camera.UpDirection;
            Vector3D LookDirection2 = Camera.LookDirection;
            LookDirection2.Normalize();
            // The pitch axis is the camera's right-hand side, look × up, normalized so only its
            // direction matters to the quaternion.
            Vector3D pitchAxis = Vector3D.CrossProduct(LookDirection2, Camera.UpDirection);
            pitchAxis.Normalize();
            double rotFact = -.50;
            rotFact = rotFact * 10;
            // Example: delta (2, 0) gives a -10 degree yaw about the current up direction and no
            // pitch.
            Quaternion rot1 = new Quaternion(yawAxis, rotFact * delta.X);
            Quaternion rot2 = new Quaternion(pitchAxis, rotFact * delta.Y);
            // The combined rotation is also applied to the up direction, so later pitch axes
            // follow the new view.
            Quaternion rot = rot1 * rot2;
            Matrix3D mat = new Matrix3D();
            mat.Rotate(rot);
            Vector3D up = mat.Transform(Camera.UpDirection);
            // right is zero, so r is zero and targetx is the pivot itself.
            Vector3D r = mat.Transform(right);
            Vector3D p = mat.Transform(position);
            Point3D targetx = rotateAround - r;
            Point3D pos = rotateAround - p;
            Camera.LookDirection = targetx - pos;
            Camera.Position = pos;
            Camera.UpDirection = up;
        }

        /// <summary>
        /// Applies the same factor on all three axes, so the model scales without distortion; a
        /// zoom of 2 doubles it.
        /// </summary>
        private void tZoom()
        {
            try
            {
                scaler.ScaleX = _Zoom;
                scaler.ScaleY = _Zoom;
                scaler.ScaleZ = _Zoom;
            }
            catch
            {
            }
        }


        /// <summary>
        /// Handles all three properties and logs each change. Both rotation property names contain
        /// _Rotate, so either one runs zSpin, which applies the X and Y deltas together.
        /// </summary>
        private static void OnControllerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                CreateLogEntry("Got in DeProp");

                zCameraController control = d as zCameraController;
                if (e.Property.Name.Contains("_Rotate"))
                {
                    control.zSpin();
                    CreateLogEntry("Rotata");
                }
                if (e.Property.Name == "_ZoomProp")
                {
                    CreateLogEntry("Zoom");
                    control.tZoom();
                    CreateLogEntry("Zoom2");
                }
            }
            catch { }
        }

        /// <summary>
        /// Attaches a listener on the file to the global Trace listeners for one write and then
        /// removes it; Trace.WriteLine also reaches every other registered listener. Any failure,
        /// such as a missing folder or a locked file, is swallowed, so logging never interrupts a
        /// property change.
        /// </summary>
        public static void CreateLogEntry(string logmessage)
        {
            try
            {
                using (FileStream fS = new FileStream(strLogPath, FileMode.Append, FileAccess.Write))
                {
                    TextWriterTraceListener listener = new TextWriterTraceListener(fS);
                    Trace.Listeners.Add(listener);

                    Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " - " + logmessage);
                    Trace.Flush();
                    listener.Close();
                    Trace.Listeners.Remove(listener);
                }
            }
            catch { }

        }

    }
    public class AnimationControl : Canvas
    {
        public static readonly DependencyProperty AlarmTriggerProp = DependencyProperty.Register("AlarmTriggerProp",
            typeof(bool), typeof(AnimationControl), new FrameworkPropertyMetadata(
        new PropertyChangedCallback(OnAlarmTriggerChanged)));

        /// <summary>
        /// Ticks every second while the alarm cycle runs; each tick may restart the flash.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Only the Default* brushes are read, by TriggerOn, as the colors each flash starts from
        /// and returns to. They must be set before the alarm turns on; a null one throws before any
        /// animation starts.
        /// </summary>
        private SolidColorBrush _AniDifMaterial;
        private SolidColorBrush _AniMaterial;
        private SolidColorBrush _AniDifBack;
        private SolidColorBrush _AniBack;
        private SolidColorBrush _DefaultMaterial;
        private SolidColorBrush _DefaultDifMaterial;
        private SolidColorBrush _DefaultBack;
        private SolidColorBrush _DefaultDifBack;

        /// <summary>
        /// Suffixes appended to this control's Name to find its materials; a control named Tank1
        /// looks up Tank1_dif1, Tank1_dif2, Tank1_spec1 and Tank1_spec2.
        /// </summary>
        public string Spec1 = "_spec1";
        public string Spec2 = "_spec2";
        public string dif1 = "_dif1";
        public string dif2 = "_dif2";
        DiffuseMaterial adif1 = null;
        DiffuseMaterial adif2 = null;
        SpecularMaterial aspec1 = null;
        SpecularMaterial aspec2 = null;
        /// <summary>
        /// Tick phase: 0 before the first tick and 1 from then on; see timer_Tick.
        /// </summary>
        int counter = 0;

        ColorAnimation back = new ColorAnimation();
        ColorAnimation difback = new ColorAnimation();
        ColorAnimation difmaterial = new ColorAnimation();
        ColorAnimation material = new ColorAnimation();
        /// <summary>
        /// True while the alarm is on; only this lets timer ticks restart the flash.
        /// </summary>
        private bool alarmActive = false;
        public AnimationControl()
        {
            Height = 0;
            Width = 0;
            back.Completed += new EventHandler(back_Completed);
            Unloaded += new RoutedEventHandler(AnimationControl_Unloaded);

            // A flash lasts 450 ms out and 450 ms back, 900 ms in all, so each restart comes about
            // 100 ms after the colors have settled.
            timer.Interval = new TimeSpan(0, 0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            Loaded += new RoutedEventHandler(AnimationControl_Loaded);
        }

        private void AnimationControl_Loaded(object sender, RoutedEventArgs e)
        {
            getMaterial();
            // Drops the value cleared on unload, so the alarm takes its source's value again.
            InvalidateProperty(AlarmTriggerProp);
        }

        void getMaterial()
        {
            // Requires a FrameworkElement parent. A missing name leaves that field null, which
            // makes TriggerOn repeat all four lookups on every call.
            FrameworkElement _Parent = (FrameworkElement)this.Parent;
            adif1 = (DiffuseMaterial)(_Parent.FindName(this.Name + dif1));
            adif2 = (DiffuseMaterial)(_Parent.FindName(this.Name + dif2));
            aspec1 = (SpecularMaterial)(_Parent.FindName(this.Name + Spec1));
            aspec2 = (SpecularMaterial)(_Parent.FindName(this.Name + Spec2));
        }
        void timer_Tick(object sender, EventArgs e)
        {
            // The first tick only moves counter from 0 to 1 and calls TriggerWait once. Every
            // later tick finds 1, calls TriggerWait, stops the timer, returns counter to 0 and
            // then 1, and calls TriggerWait again. While alarmActive is true, TriggerOn restarts
            // the timer; once it is false, nothing restarts it and the stop ends the cycle.
            if (counter == 1)
            {
                TriggerWait();
                timer.Stop();
                counter = 0;
            }
            if (counter == 0)
            {
                counter++;
            }
            TriggerWait();

        }
        private void AnimationControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the alarm on unload stops the restart cycle, so a control that is no longer
            // shown does not keep animating. SetCurrentValue keeps a binding on AlarmTrigger.
            SetCurrentValue(AlarmTriggerProp, false);
            alarmActive = false;
        }

        private void back_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Flashes all four materials from their default colors to flashColor and back. Both each
        /// material's Color and its brush's Color are animated. With the default HoldEnd fill,
        /// every color ends held at its default, and the timer started at the end schedules the
        /// next flash.
        /// </summary>
        public void TriggerOn()
        {
            try
            {

                Color flashColor = Color.FromRgb(222, 82, 71);
                TimeSpan time = new TimeSpan(0, 0, 0, 0, 450);

                back = new ColorAnimation();
                back.From = DefaultBack.Color;
                back.To = flashColor;
                back.Duration = time;

                back.AutoReverse = true;
                difback = new ColorAnimation();
                difback.From = DefaultDifBack.Color;
                difback.To = flashColor;
                difback.Duration = time;
                difback.AutoReverse = true;
                difmaterial.From = DefaultDifMaterial.Color;
                difmaterial.To = flashColor;
                difmaterial.Duration = time;
                difmaterial.AutoReverse = true;
                material = new ColorAnimation();
                material.From = DefaultMaterial.Color;
                material.To = flashColor;
                material.Duration = time;
                material.AutoReverse = true;
                // Retries the lookup in case it failed on Loaded; a material still missing makes
                // the next call throw, which is swallowed.
                if (adif1 == null || adif2 == null || aspec1 == null || aspec2 == null)
                {
                    getMaterial();
                }

                aspec2.BeginAnimation(SpecularMaterial.ColorProperty, back);
                aspec1.BeginAnimation(SpecularMaterial.ColorProperty, material);
                adif1.BeginAnimation(DiffuseMaterial.ColorProperty, difmaterial);
                adif2.BeginAnimation(DiffuseMaterial.ColorProperty, difback);

                // The casts require each Brush to be a SolidColorBrush.
                ((SolidColorBrush)aspec1.Brush).BeginAnimation(SolidColorBrush.ColorProperty, material);

                ((SolidColorBrush)aspec2.Brush).BeginAnimation(SolidColorBrush.ColorProperty, back);

                ((SolidColorBrush)adif1.Brush).BeginAnimation(SolidColorBrush.ColorProperty, difmaterial);

                ((SolidColorBrush)adif2.Brush).BeginAnimation(SolidColorBrush.ColorProperty, difback);
                back.Completed += new EventHandler(back_Completed);
                timer.Start();
            }
            catch
            {

            }
        }
        public void ChangeColor()
        {

        }

        public SolidColorBrush AniDifMaterial
        {
            get { return _AniDifMaterial; }
            set { _AniDifMaterial = value; }
        }
        public SolidColorBrush AniMaterial
        {
            get { return _AniMaterial; }
            set { _AniMaterial = value; }
        }
        public SolidColorBrush AniDifBack
        {
            get { return _AniDifBack; }
            set { _AniDifBack = value; }
        }
        public SolidColorBrush AniBack
        {
            get { return _AniBack; }
            set { _AniBack = value; }
        }
        public SolidColorBrush DefaultMaterial
        {
            get { return _DefaultMaterial; }
            set { _DefaultMaterial = value; }
        }
        public SolidColorBrush DefaultDifMaterial
        {
            get { return _DefaultDifMaterial; }
            set { _DefaultDifMaterial = value; }
        }
        public SolidColorBrush DefaultBack
        {
            get { return _DefaultBack; }
            set { _DefaultBack = value; }
        }
        public SolidColorBrush DefaultDifBack
        {
            get { return _DefaultDifBack; }
            set { _DefaultDifBack = value; }
        }
        public bool AlarmTrigger
        {
            get { return (bool)GetValue(AlarmTriggerProp); }
            set { SetValue(AlarmTriggerProp, value); }
        }
        /// <summary>
        /// Called by the timer; restarts the flash only while alarmActive is true.
        /// </summary>
        public void TriggerWait()
        {
            try
            {
                if (alarmActive)
                {
                    TriggerOn();
                }
            }
            catch { }
        }
        public void TriggerOff()
        {
            ChangeColor();

        }
        private static void OnAlarmTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            try
            {

                // Turning the alarm off only clears alarmActive: the running flash finishes on its
                // own and holds the default colors, and the next tick stops the timer.
                AnimationControl control = d as AnimationControl;

                if (e.Property.Name == "AlarmTriggerProp")
                {
                    if ((bool)e.NewValue == true)
                    {
                        // TriggerOn runs before alarmActive is set, so the first flash does not
                        // depend on it; the later timer restarts do.
                        control.TriggerOn();
                        control.alarmActive = true;
                    }
                    else
                    {
                        control.alarmActive = false;
                        control.TriggerOff();
                    }

                }
            }
            catch
            {
            }
        }
    }


}
