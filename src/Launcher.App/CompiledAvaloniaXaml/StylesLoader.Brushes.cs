/*
 * Builds theme brushes on demand from colour resources. Each public builder names one or two
 * colour keys and passes them to a shared helper, which makes either a solid brush, a three-stop
 * diagonal border gradient or a two-stop accent gradient. Every colour is looked up through a
 * StaticResourceExtension against the caller's service provider, so the keys must be resolvable
 * from the scope where the brush is requested. Each call returns a new brush, and a lookup that
 * yields anything but a Color becomes default(Color).
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CompiledAvaloniaXaml {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class StylesLoader {
        private partial class BrushFactory {
            /// <summary>
            /// Relative units make these points fractions of the target's bounds, so (0,0) is the
            /// top-left and (1,1) the bottom-right corner at any control size.
            /// </summary>
            private static readonly RelativePoint DiagonalStart = new RelativePoint(0, 0, RelativeUnit.Relative);
            /// <summary>
            /// Accent gradients begin 30% of the way along the top edge. On a 200-pixel-wide
            /// control the line runs from x=60 at the top to the bottom-right corner, which is
            /// steeper than the full border diagonal.
            /// </summary>
            private static readonly RelativePoint AccentStart = new RelativePoint(0.3, 0, RelativeUnit.Relative);
            private static readonly RelativePoint DiagonalEnd = new RelativePoint(1, 1, RelativeUnit.Relative);

            /// <summary>
            /// The builders return object, so they all share one signature that takes a service
            /// provider.
            /// </summary>
            public static object BuildColorBorderAccentBrush(IServiceProvider serviceProvider) {
                return CreateSolidBrush(serviceProvider, "ColorBorderAccent");
            }

            public static object BuildColorBorderSubtleBrush(IServiceProvider serviceProvider) {
                return CreateSolidBrush(serviceProvider, "ColorBorderSubtle");
            }

            /// <summary>
            /// Gradient builders pair an Extreme key with a Mean key. The helper places the Extreme
            /// colour at both corners and the Mean colour across the centre.
            /// </summary>
            public static object BuildColorBorderSubtleGradientBrush(IServiceProvider serviceProvider) {
                return CreateBorderGradientBrush(serviceProvider, "ColorBorderSubtleExtreme", "ColorBorderSubtleMean");
            }

            public static object BuildColorBorderStrongBrush(IServiceProvider serviceProvider) {
                return CreateSolidBrush(serviceProvider, "ColorBorderStrong");
            }

            public static object BuildColorBorderStrongGradientBrush(IServiceProvider serviceProvider) {
                return CreateBorderGradientBrush(serviceProvider, "ColorBorderStrongExtreme", "ColorBorderStrongMean");
            }

            public static object BuildColorBorderSelectionBrush(IServiceProvider serviceProvider) {
                return CreateSolidBrush(serviceProvider, "ColorBorderSelection");
            }

            public static object BuildColorBorderSelectionGradientBrush(IServiceProvider serviceProvider) {
                return CreateBorderGradientBrush(serviceProvider, "ColorBorderSelectionExtreme", "ColorBorderSelectionMean");
            }

            /// <summary>
            /// Accent keys run from Start at offset 0 to End at offset 1. The pointer-over variants
            /// use their own key pairs rather than changing this brush.
            /// </summary>
            public static object BuildAccentGreenGradientBrush(IServiceProvider serviceProvider) {
                return CreateAccentGradientBrush(serviceProvider, "ColorAccentGreenStart", "ColorAccentGreenEnd");
            }

            public static object BuildAccentGreenPointerOverGradientBrush(IServiceProvider serviceProvider) {
                return CreateAccentGradientBrush(serviceProvider, "ColorAccentGreenPointerOverStart", "ColorAccentGreenPointerOverEnd");
            }

            public static object BuildAccentYellowGradientBrush(IServiceProvider serviceProvider) {
                return CreateAccentGradientBrush(serviceProvider, "ColorAccentYellowStart", "ColorAccentYellowEnd");
            }

            public static object BuildAccentYellowPointerOverGradientBrush(IServiceProvider serviceProvider) {
                return CreateAccentGradientBrush(serviceProvider, "ColorAccentYellowPointerOverStart", "ColorAccentYellowPointerOverEnd");
            }

            public static object BuildAccentBlueGradientBrush(IServiceProvider serviceProvider) {
                return CreateAccentGradientBrush(serviceProvider, "ColorAccentBlueStart", "ColorAccentBlueEnd");
            }

            private static SolidColorBrush CreateSolidBrush(IServiceProvider serviceProvider, string colorKey) {
                SolidColorBrush brush = new SolidColorBrush();
                // The colour is copied into the brush when it is built, so it does not follow
                // later changes to the resource.
                brush.Color = ResolveColor(serviceProvider, colorKey);
                return brush;
            }

            // Extreme colour at both ends, mean colour in the middle.
            private static LinearGradientBrush CreateBorderGradientBrush(IServiceProvider serviceProvider, string extremeKey, string meanKey) {
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = DiagonalStart;
                brush.EndPoint = DiagonalEnd;
                // The extreme key is looked up twice, once for each end. Using the same colour at
                // offsets 0 and 1 makes the gradient symmetric about the 0.5 stop.
                brush.GradientStops.Add(CreateStop(serviceProvider, extremeKey, 0));
                brush.GradientStops.Add(CreateStop(serviceProvider, meanKey, 0.5));
                brush.GradientStops.Add(CreateStop(serviceProvider, extremeKey, 1));
                return brush;
            }

            private static LinearGradientBrush CreateAccentGradientBrush(IServiceProvider serviceProvider, string startKey, string endKey) {
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = AccentStart;
                brush.EndPoint = DiagonalEnd;
                // These offsets measure along the line from AccentStart to DiagonalEnd. The
                // top-left region before that line starts takes the Start colour.
                brush.GradientStops.Add(CreateStop(serviceProvider, startKey, 0));
                brush.GradientStops.Add(CreateStop(serviceProvider, endKey, 1));
                return brush;
            }

            private static GradientStop CreateStop(IServiceProvider serviceProvider, string colorKey, double offset) {
                GradientStop stop = new GradientStop();
                stop.Color = ResolveColor(serviceProvider, colorKey);
                // The offset is a fraction of the gradient line. For example, 0.5 puts the stop
                // halfway between StartPoint and EndPoint.
                stop.Offset = offset;
                return stop;
            }

            private static Color ResolveColor(IServiceProvider serviceProvider, string colorKey) {
                object value = new StaticResourceExtension(colorKey).ProvideValue(serviceProvider);
                // A null or non-Color value, such as a brush stored under the key, falls back to
                // default(Color) rather than failing the cast.
                return value is Color color ? color : default;
            }
        }
    }
}
