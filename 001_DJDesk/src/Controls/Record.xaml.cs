/*
 * A turntable-style control that lets the user scrub one playback channel by dragging around its
 * centre. It enables or disables itself from messenger notices about its own channel. On press it
 * sends a pause, on each small drag step a new position, and on release a resume, all tagged with
 * ChannelNo so several decks can share the default messenger. The rotation of the template's
 * adjust ellipse stands for the playback position at ten degrees per second, both when the user
 * drags and when CurrentTime is set from outside.
 */
using DJDesk.Message;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DJDesk.Controls
{
    /// <summary>
    /// Record.xaml 的交互逻辑
    /// </summary>
    public partial class Record : UserControl
    {


        public Record()
        {
            InitializeComponent();
            // Handlers and subscriptions wait for Loaded, by which point OnApplyTemplate has
            // filled adjustEllipse, which the handler dereferences.
            Loaded += Record_Loaded;
        }

        private void Record_Loaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseUp += OnMouseUp;
            MouseMove += OnMouseMove;
            adjustEllipse.Visibility = Visibility.Visible;

            // A disabled WPF element receives no mouse input, so dragging stays off until a file
            // is loaded on this channel.
            IsEnabled = false;


            // Both messages reach every deck; the handlers act only when RecordChannelNo equals
            // this control's ChannelNo.
            Messenger.Default.Register<SoundPlayer_LoadedFile>(this, OnLoadedFile);
            Messenger.Default.Register<SoundPlayer_Stop>(this, OnStop);

        }

        private void OnLoadedFile(SoundPlayer_LoadedFile loadFile)
        {
            if (loadFile.RecordChannelNo == ChannelNo)
            {
                IsEnabled = true;
            }
        }

        private void OnStop(SoundPlayer_Stop s)
        {
            if (s.RecordChannelNo == ChannelNo)
            {
                IsEnabled = false;
            }
        }


        private Ellipse animationEllipse;
        private RotateTransform animationEllipse_Rotation;

        private Ellipse adjustEllipse;
        private RotateTransform adjustEllipse_Rotation;


        /// <summary>
        /// Screen angle in degrees of the previous drag sample; null means there is no baseline
        /// yet, so the next move only records one.
        /// </summary>
        private double? lastAngle = null;


        double playSecond = 180;

        int secondsOfPerCircle = 10;



        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Playback stays paused for the whole drag and is resumed in OnMouseUp.
            Messenger.Default.Send<Record_Pause>(new Record_Pause() {RecordChannelNo=ChannelNo });
            lastAngle = null;
            // Capturing keeps OnMouseMove receiving events when the pointer leaves the control
            // during the drag.
            Mouse.Capture(this);
        }


        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Messenger.Default.Send<Record_Resume>(new Record_Resume() {RecordChannelNo=ChannelNo });
            lastAngle = null;
            Mouse.Capture(null);
        }


        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a capture, such as plain hovering, are ignored.
            if (Mouse.Captured == this)
            {


                //获取鼠标相对于控件的位置
                Point mousePos = Mouse.GetPosition(this);

                //计算中心点
                Point center = new Point(ActualWidth / 2, ActualHeight / 2);

                //计算鼠标相对于中心的角度

                double angle = Math.Atan2(mousePos.Y - center.Y, mousePos.X - center.X);
                double deg = angle * 180 / Math.PI; //弧度转角度

                //左半边角度处理
                if (mousePos.X - center.X < 0)
                {
                    // Atan2 gives -180 to 180 degrees; points left of centre are shifted by half a
                    // turn, so -135 becomes 45 and 180 becomes 360.
                    deg += 180;
                }

                if (deg < 0)//-180 ~ 180
                {
                    deg += 360; // 转换成 0 ~ 360
                }

                if (lastAngle != null)
                {
                    double delta = (deg - lastAngle.Value);
                    // Steps of 20 degrees or more are dropped but still become the new baseline,
                    // so a jump such as 359 to 1 (delta -358) does not spin the record.
                    if (Math.Abs(delta) < 20)
                    {
                        adjustEllipse_Rotation.Angle += delta;

                        // Dragging backwards cannot go before position zero.
                        if (adjustEllipse_Rotation.Angle < 0)
                        {
                            adjustEllipse_Rotation.Angle = 0;
                        }

                        // Angle times 0.1 gives seconds, so 360 degrees seeks to 36 seconds;
                        // CurrentTimeChangedCallback applies the inverse.
                        Messenger.Default.Send<Record_SetCurrentTime>(new Record_SetCurrentTime()
                        {
                            RecordChannelNo = ChannelNo,
                            BeginTime = TimeSpan.FromSeconds(adjustEllipse_Rotation.Angle * 0.1)
                        });
                    }
                }

                lastAngle = deg;

            }
        }

        #region DependencyProperty

        public static readonly DependencyProperty BPMProperty = DependencyProperty.Register("BPM", typeof(string), typeof(Record), new PropertyMetadata(null));
        public string BPM
        {
            get
            {
                return (string)GetValue(BPMProperty);
            }
            set
            {
                SetValue(BPMProperty, value);
            }
        }

        /// <summary>
        /// Channel this deck answers for; it is matched against RecordChannelNo in incoming
        /// messages and stamped on every outgoing one.
        /// </summary>
        public static readonly DependencyProperty ChannelNoProperty = DependencyProperty.Register("ChannelNo", typeof(int), typeof(Record),new PropertyMetadata(0));
        public int ChannelNo
        {
            get
            {
                return (int)GetValue(ChannelNoProperty);
            }
            set
            {
                SetValue(ChannelNoProperty, value);
            }
        }

        public static readonly DependencyProperty IsShowBPMProperty = DependencyProperty.Register("IsShowBPM", typeof(bool), typeof(Record), new PropertyMetadata(false));
        public bool IsShowBPM
        {
            get
            {
                return (bool)GetValue(IsShowBPMProperty);
            }
            set
            {
                SetValue(IsShowBPMProperty, value);
            }
        }



        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(

            "CurrentTime",
            typeof(TimeSpan),
            typeof(Record),
            new PropertyMetadata(
                TimeSpan.Zero,
                CurrentTimeChangedCallback
            )
        );

        public TimeSpan CurrentTime
        {
            get
            {
                return (TimeSpan)GetValue(CurrentTimeProperty);
            }
            set
            {
                SetValue(CurrentTimeProperty, value);
            }
        }

        public static void CurrentTimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var record = d as Record;

            // Milliseconds over 100 gives degrees, so 36 s (36000 ms) sets 360 degrees. This
            // relies on OnApplyTemplate having already set adjustEllipse_Rotation.
            record.adjustEllipse_Rotation.Angle = ((TimeSpan)e.NewValue).TotalMilliseconds / 100;


        }

        #endregion
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are looked up by name in the control template; a part of a different element
            // type makes the cast throw. The rotation fields drive both dragging and CurrentTime
            // updates.
            this.animationEllipse = (Ellipse)this.Template.FindName("PART_AnimationEllipse", this);
            this.animationEllipse_Rotation = (RotateTransform)this.Template.FindName("PART_AnimationEllipse_Rotation", this);

            this.adjustEllipse = (Ellipse)this.Template.FindName("PART_AdjustEllipse", this);
            this.adjustEllipse_Rotation = (RotateTransform)this.Template.FindName("PART_AdjustEllipse_Rotation", this);

        }
    }
}
