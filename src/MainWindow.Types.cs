/*
 * Holds small helper types for the main window: an adapter that exposes a native window handle
 * through the Windows Forms owner interface, enums naming the glossary and tips screens, and plain
 * records for exit-survey bubbles, startup entries and process-row controls. It also adds a brush
 * extension that builds a three-stop gradient along a given angle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using DiagHubv2.Models;
using DiagHubv2.Services;
using DrawingRectangle = System.Drawing.Rectangle;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lets a WPF window's native handle stand in wherever a Windows Forms API asks for an
        /// IWin32Window owner; the handle is fixed at construction.
        /// </summary>
        private sealed class WpfWin32Window : System.Windows.Forms.IWin32Window
        {
            public WpfWin32Window(IntPtr handle) => Handle = handle;
            public IntPtr Handle { get; }
        }

        private enum GlossaryView { Home, Category, Detail }
        private enum TipsView { Home, Category }
        // ── Exit-survey bubbles ──
        // Each bubble carries its own emoji, label, accent and click action.
        private struct EsChoice
        {
            public string Emoji;
            public string Label;
            public Color  Accent;
            public Action OnClick;
            public EsChoice(string emoji, string label, Color accent, Action onClick) { Emoji = emoji; Label = label; Accent = accent; OnClick = onClick; }
        }
        // Row describing a startup item with a short self-description
        // and a flag for suspicious entries.
        private sealed class OptStartupItem
        {
            public string Name;
            public string Publisher;
            public string SelfDesc;
            public bool Suspicious;
        }
        private class ProcessRowVisuals // Holds the UI elements of a process row
        {
            public Border Container;
            public Ellipse Pip;
            public TextBlock NameTb;
            public TextBlock PidTb;
            public TextBlock CpuTb;
            public TextBlock MemTb;
            public TextBlock StatusTb;
        }
    }
    internal static class BrushExtensions
    {
        /// <summary>
        /// Places the start and end points opposite each other on a circle of radius 0.5 around the
        /// centre of the relative box. Angle 0 gives (0,0.5) to (1,0.5), left to right, and 90
        /// gives (0.5,0) to (0.5,1), top to bottom, because WPF's y axis points down.
        /// </summary>
        internal static LinearGradientBrush WithAngle(this LinearGradientBrush b, double angle, Color c1, Color c2, Color c3)
        {
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            double radians = angle * Math.PI / 180.0;
            linearGradientBrush.StartPoint = new Point(0.5 - Math.Cos(radians) * 0.5, 0.5 - Math.Sin(radians) * 0.5);
            linearGradientBrush.EndPoint = new Point(0.5 + Math.Cos(radians) * 0.5, 0.5 + Math.Sin(radians) * 0.5);
            // The middle colour sits exactly halfway, with the first and last colours at the two
            // ends.
            linearGradientBrush.GradientStops.Add(new GradientStop(c1, 0.0));
            linearGradientBrush.GradientStops.Add(new GradientStop(c2, 0.5));
            linearGradientBrush.GradientStops.Add(new GradientStop(c3, 1.0));
            return linearGradientBrush;
        }
    }
}
