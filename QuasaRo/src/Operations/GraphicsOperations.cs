/*
 * Animates the application's main window to a new size while keeping its center in place, using
 * one WPF storyboard of up to four double animations. The caller's AnimationMode picks the
 * duration, and the window's current geometry supplies the start values. The storyboard targets
 * Width, Height, Top and Left of Application.Current.MainWindow, so it must run on the thread that
 * owns that window, as WPF objects require.
 */
using QuasaRo.Enums;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace QuasaRo.Operations
{
    internal class GraphicsOperations
    {



        internal static void AnimateSize(double newHeight, double newWidth, AnimationMode aniMode)
        {

            //handle animation setting
            int millisec = 0;

            // Fast, Medium and Slow map to 100, 200 and 300 ms; None and any unlisted value get 1
            // ms, so the window reaches its target almost at once but still goes through the same
            // storyboard.
            switch (aniMode)
            {
                case AnimationMode.Fast:
                    millisec = 100;
                    break;
                case AnimationMode.Medium:
                    millisec = 200;
                    break;
                case AnimationMode.Slow:
                    millisec = 300;
                    break;
                case AnimationMode.None:
                    millisec = 1;
                    break;
                default:
                    millisec = 1;
                    break;

            }


            // Current geometry is truncated to whole units, so the animations start from the
            // integer part of each value.
            int oldHeight = (int)Application.Current.MainWindow.Height;
            int oldWidth = (int)Application.Current.MainWindow.Width;

            int oldTopLoc = (int)Application.Current.MainWindow.Top;
            int oldLeftLoc = (int)Application.Current.MainWindow.Left;


            // Shifting by half the size change keeps the center fixed: with Top 100, Height 600
            // and a new height of 400, the new Top is 100 + (600 - 400) / 2 = 200; growing gives a
            // negative shift and moves the window up.
            int newTopLoc = (int)(oldTopLoc + (oldHeight - newHeight) / 2);
            int newLeftLoc = (int)(oldLeftLoc + (oldWidth - newWidth) / 2);

            //get storyboard object
            Storyboard stryBd = new Storyboard();

            // The storyboard's duration equals each child's, so the storyboard ends when the
            // animations do.
            stryBd.Duration = new Duration(new TimeSpan(0, 0, 0, 0, millisec));

            DoubleAnimation dblAniWidth = new DoubleAnimation(oldWidth, newWidth, new Duration(new TimeSpan(0, 0, 0, 0, millisec)));
            DoubleAnimation dblAniHeight = new DoubleAnimation(oldHeight, newHeight, new Duration(new TimeSpan(0, 0, 0, 0, millisec)));

            DoubleAnimation dblAniTop = new DoubleAnimation(oldTopLoc, newTopLoc, new Duration(new TimeSpan(0, 0, 0, 0, millisec)));
            DoubleAnimation dblAniLeft = new DoubleAnimation(oldLeftLoc, newLeftLoc, new Duration(new TimeSpan(0, 0, 0, 0, millisec)));


            Storyboard.SetTarget(dblAniWidth, Application.Current.MainWindow);
            Storyboard.SetTargetProperty(dblAniWidth, new PropertyPath(FrameworkElement.WidthProperty));

            Storyboard.SetTarget(dblAniHeight, Application.Current.MainWindow);
            Storyboard.SetTargetProperty(dblAniHeight, new PropertyPath(FrameworkElement.HeightProperty));

            Storyboard.SetTarget(dblAniTop, Application.Current.MainWindow);
            Storyboard.SetTargetProperty(dblAniTop, new PropertyPath(Window.TopProperty));

            Storyboard.SetTarget(dblAniLeft, Application.Current.MainWindow);
            Storyboard.SetTargetProperty(dblAniLeft, new PropertyPath(Window.LeftProperty));

            stryBd.Children.Add(dblAniWidth);
            stryBd.Children.Add(dblAniHeight);
            // dont provide topzero left 
            if (oldTopLoc > 0)
            {
                // Only Top is tested, so when Top is zero or negative both position animations are
                // left out and the window resizes from its top-left corner.
                stryBd.Children.Add(dblAniTop);
                stryBd.Children.Add(dblAniLeft);
            }
            // With WPF's default HoldEnd fill behavior, the final values stay applied to the
            // window after the storyboard finishes.
            stryBd.Begin();
        }

    }
}
