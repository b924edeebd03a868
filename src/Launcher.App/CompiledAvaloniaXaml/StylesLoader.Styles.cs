/*
 * Builds the application's theme in code by appending Avalonia styles, one after another, to a
 * supplied Styles collection. Populate is the single entry point and adds every style in a fixed
 * order; three helpers stamp out repeated families of button styles for a given class name. Small
 * selector and setter builders compose type, class, pseudo-class, template and descendant
 * selectors, so each style stays one expression. Avalonia applies matching styles in collection
 * order, so where two selectors match one control, the setter added later wins; this makes the
 * order of the Add calls significant.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Launcher.App.Views;
using SvgControl = Avalonia.Svg.Skia.Svg;

namespace CompiledAvaloniaXaml
{
    public partial class StylesLoader
    {
        /// <summary>
        /// Base URI for resolving the "Inter" font family from the application's embedded assets.
        /// </summary>
        private static readonly Uri StylesBaseUri = new Uri("avares://Selraro Hub/Assets/Styles.axaml");

        /// <summary>
        /// One shared immutable brush reused by every style that clears a background; in Avalonia's
        /// ARGB packing, the high byte (alpha) is zero, so it paints nothing.
        /// </summary>
        private static readonly IImmutableSolidColorBrush TransparentBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);

        /// <summary>
        /// Appends all styles in sequence; general type styles come before the class-qualified and
        /// state-qualified styles that refine them, so the refinements override them.
        /// </summary>
        public static void Populate(IServiceProvider serviceProvider, Styles styles)
        {
            // Window defaults. Font family, size and foreground set here are inherited by text
            // inside the window unless a more specific style below overrides them.
            styles.Add(StyleFor(TypeSelector<Window>(),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Value(TemplatedControl.FontFamilyProperty, new FontFamily(StylesBaseUri, "Inter")),
                Value(TemplatedControl.FontSizeProperty, 14d),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextPrimary")));

            // Targets only the presenter named PART_ContentPresenter inside a ToolTip template, so
            // tooltip text gets the same 14 size as the rest of the UI.
            styles.Add(StyleFor(Selectors.Name(InTemplate<ContentPresenter>(TypeSelector<ToolTip>()), "PART_ContentPresenter"),
                Value(ContentPresenter.FontSizeProperty, 14d)));

            // A collapsed side panel starts at width 0. The transition animates any later width
            // change over 200 ms, so toggling the "opened" class slides the panel between 0 and
            // 480.
            styles.Add(StyleFor(WithClasses(TypeSelector<ProductDetailsView>(), "side-panel"),
                Value(Layoutable.WidthProperty, 0d),
                Value(Animatable.TransitionsProperty, new Transitions
                {
                    new DoubleTransition
                    {
                        // The transition reacts only to Width; other property changes on the panel
                        // apply immediately.
                        Property = Layoutable.WidthProperty,
                        Duration = TimeSpan.FromMilliseconds(200),
                    },
                })));

            // Requires both classes; because it is added after the zero-width style, its 480 wins
            // while "opened" is present.
            styles.Add(StyleFor(WithClasses(TypeSelector<ProductDetailsView>(), "side-panel", "opened"),
                Value(Layoutable.WidthProperty, 480d)));

            // A Grid carrying the same class gets a fixed 480 width with no transition.
            styles.Add(StyleFor(WithClasses(TypeSelector<Grid>(), "side-panel"),
                Value(Layoutable.WidthProperty, 480d)));

            // Rotation is about the control's centre (0.5, 0.5 relative), and an explicit
            // RotateTransform is set so the spin animation has an angle to drive.
            var spinner = StyleFor(WithClasses(TypeSelector<SvgControl>(), "spinner"),
                Value(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)),
                Value(Visual.RenderTransformProperty, new RotateTransform { Angle = 0d }));
            // The animation belongs to the style, so it runs only while an Svg control carries the
            // "spinner" class.
            spinner.Animations.Add(CreateSpinAnimation());
            styles.Add(spinner);

            // Base look for every Button; the class-qualified button styles later in the list
            // override parts of it.
            styles.Add(StyleFor(TypeSelector<Button>(),
                Value(TemplatedControl.PaddingProperty, new Thickness(8d, 8d, 8d, 8d)),
                Value(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Value(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                Value(TemplatedControl.FontSizeProperty, 14d),
                Value(TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextPrimary"),
                Resource(TemplatedControl.BackgroundProperty, "BrushBackgroundElevated"),
                Resource(TemplatedControl.BorderBrushProperty, "BrushBorderSubtle"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                Value(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));

            // State styles set the ContentPresenter inside the button template rather than the
            // Button, so they act on the element that draws the background and border.
            styles.Add(StyleFor(ButtonPresenter(":pointerover"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundElevatedPointerOver"),
                Resource(ContentPresenter.BorderBrushProperty, "BrushBorderSubtle"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Disabled plain buttons keep their normal brushes but drop to 25% opacity; the accent
            // buttons later reset this to 1.
            styles.Add(StyleFor(ButtonPresenter(":disabled"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundElevated"),
                Resource(ContentPresenter.BorderBrushProperty, "BrushBorderSubtle"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                Value(Visual.OpacityProperty, 0.25)));

            // Borderless transparent variant. Its pointer-over and disabled presenter styles below
            // also zero the border thickness, because the base state styles would otherwise
            // restore 1.
            styles.Add(StyleFor(ButtonWith("transparent-primary-no-border"),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextPrimary"),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Sets CSS on every Svg anywhere inside such a button; !important makes the stroke
            // colour beat the SVG file's own stroke values.
            styles.Add(StyleFor(ButtonSvg("transparent-primary-no-border"),
                Value(SvgControl.CssProperty, "* { stroke: #E6E6E6 !important; }")));

            // Hover switches to the pointer-over text and background brushes and keeps the border
            // at zero.
            styles.Add(StyleFor(ButtonPresenter("transparent-primary-no-border", ":pointerover"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimaryPointerOver"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundTransparentPointerOver"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            styles.Add(StyleFor(ButtonPresenter("transparent-primary-no-border", ":disabled"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Value(ContentPresenter.BackgroundProperty, TransparentBrush),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Disabled icons add a 0.5 opacity to the same stroke rule; this style is added after
            // the plain one, so it replaces that CSS while the button is disabled.
            styles.Add(StyleFor(ButtonSvg("transparent-primary-no-border", ":disabled"),
                Value(SvgControl.CssProperty, "* { opacity: 0.5 !important; stroke: #E6E6E6 !important; }")));

            // Same shape as the primary borderless variant, but using the secondary text brush.
            styles.Add(StyleFor(ButtonWith("transparent-secondary-no-border"),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextSecondary"),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Adding "selected" changes only the foreground; background and border come from the
            // style above.
            styles.Add(StyleFor(ButtonWith("transparent-secondary-no-border", "selected"),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextSecondarySelected")));

            // Hover keeps the secondary foreground, so hovering alone does not look like
            // selection.
            styles.Add(StyleFor(ButtonPresenter("transparent-secondary-no-border", ":pointerover"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextSecondary"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundTransparentPointerOver"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Three conditions must all hold; placed after the plain hover style, it keeps the
            // selected foreground while the pointer is over a selected button.
            styles.Add(StyleFor(ButtonPresenter("transparent-secondary-no-border", "selected", ":pointerover"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextSecondarySelected"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundTransparentPointerOver"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Disabled secondary buttons show no background and no border.
            styles.Add(StyleFor(ButtonPresenter("transparent-secondary-no-border", ":disabled"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextSecondary"),
                Value(ContentPresenter.BackgroundProperty, TransparentBrush),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // This variant sets icon CSS only in the disabled state, and without an opacity
            // change.
            styles.Add(StyleFor(ButtonSvg("transparent-secondary-no-border", ":disabled"),
                Value(SvgControl.CssProperty, "* { stroke: #E6E6E6 !important; }")));

            // Transparent button whose border uses the primary text brush at 1 unit.
            styles.Add(StyleFor(ButtonWith("transparent-primary-with-border"),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextPrimary"),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Resource(TemplatedControl.BorderBrushProperty, "BrushTextPrimary"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Icon stroke for the bordered primary variant in its normal state.
            styles.Add(StyleFor(ButtonSvg("transparent-primary-with-border"),
                Value(SvgControl.CssProperty, "* { stroke: #E6E6E6 !important; }")));

            styles.Add(StyleFor(ButtonPresenter("transparent-primary-with-border", ":pointerover"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimaryPointerOver"),
                Resource(ContentPresenter.BackgroundProperty, "ColorBackgroundTransparentPointerOver"),
                Resource(ContentPresenter.BorderBrushProperty, "BrushTextPrimaryPointerOver"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Disabled keeps the same border and foreground brushes; only the background is forced
            // to transparent.
            styles.Add(StyleFor(ButtonPresenter("transparent-primary-with-border", ":disabled"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Value(ContentPresenter.BackgroundProperty, TransparentBrush),
                Resource(ContentPresenter.BorderBrushProperty, "BrushTextPrimary"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // The disabled icon CSS adds opacity 0.5 to the normal stroke rule.
            styles.Add(StyleFor(ButtonSvg("transparent-primary-with-border", ":disabled"),
                Value(SvgControl.CssProperty, "* { opacity: 0.5 !important; stroke: #E6E6E6 !important; }")));

            // Modifier class: only the font size changes, so it can be combined with any button
            // variant class.
            styles.Add(StyleFor(ButtonWith("dialog-button"),
                Value(TemplatedControl.FontSizeProperty, 16d)));

            // Each call adds five styles for one outlined variant; for example, the stroke
            // "#A8A8A8" becomes the CSS "* { stroke: #A8A8A8 !important; }".
            AddOutlinedButton(styles, "transparent-subtle-with-border", "BrushTextSecondary",
                "ColorBackgroundTransparentPointerOver", "#A8A8A8");
            AddOutlinedButton(styles, "transparent-warning-with-border", "BrushAccentWarning",
                "BrushAccentTransparentWarning", "#EBD546");
            AddOutlinedButton(styles, "transparent-danger-with-border", "BrushAccentDanger",
                "BrushAccentTransparentDanger", "#BB5555");

            // Each call adds three styles for a filled accent button; only the class and the two
            // background keys differ between calls.
            AddAccentButton(styles, "green", "BrushAccentGreen", "BrushAccentGreenPointerOver");
            AddAccentButton(styles, "yellow", "BrushAccentYellow", "BrushAccentYellowPointerOver");
            AddAccentButton(styles, "blue", "BrushAccentBlue", "BrushAccentBluePointerOver");
            AddAccentButton(styles, "red", "BrushAccentRed", "BrushAccentRedPointerOver");

            // Card buttons have rounded corners, no padding and a 2-unit border; the brushes are
            // resource keys and resolve when the style is applied.
            styles.Add(StyleFor(ButtonWith("card"),
                Value(TemplatedControl.CornerRadiusProperty, new CornerRadius(26d, 26d, 26d, 26d)),
                Value(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)),
                Resource(TemplatedControl.BackgroundProperty, "BrushBackgroundElevatedGradient"),
                Resource(TemplatedControl.BorderBrushProperty, "BrushBorderSubtleGradient"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d))));

            // Hover swaps only the border brush and restates the background and thickness on the
            // presenter.
            styles.Add(StyleFor(ButtonPresenter("card", ":pointerover"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundElevatedGradient"),
                Resource(ContentPresenter.BorderBrushProperty, "BrushBorderStrongGradient"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d))));

            // Selected cards get the selected background and border brushes; this style is added
            // after the plain card style, so these values win.
            styles.Add(StyleFor(ButtonWith("card", "selected"),
                Resource(TemplatedControl.BackgroundProperty, "BrushBackgroundElevatedSelectedGradient"),
                Resource(TemplatedControl.BorderBrushProperty, "BrushBorderSelectionGradient"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d))));

            // Needed so that hovering over a selected card keeps the selected brushes and does not
            // fall back to the plain card hover look.
            styles.Add(StyleFor(ButtonPresenter("card", "selected", ":pointerover"),
                Resource(ContentPresenter.BackgroundProperty, "BrushBackgroundElevatedSelectedGradient"),
                Resource(ContentPresenter.BorderBrushProperty, "BrushBorderSelectionGradient"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d))));

            // Text inside cards is centred, wraps, and is larger than the 14 default set by the
            // TextBlock type style below.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "card"),
                Value(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                Value(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                Value(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                Value(TextBlock.FontSizeProperty, 20d),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondary")));

            // Only the foreground changes when a card text block is also selected.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "card", "selected"),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondarySelected")));

            // Card icons scale uniformly; the CSS overrides the fill of every SVG element with
            // !important.
            styles.Add(StyleFor(WithClasses(TypeSelector<SvgControl>(), "card"),
                Value(SvgControl.StretchProperty, Stretch.Uniform),
                Value(SvgControl.CssProperty, "* { fill: #9F9F9F !important; }")));

            // Added after the card icon style, so while "selected" is present it replaces that
            // style's fill rule.
            styles.Add(StyleFor(WithClasses(TypeSelector<SvgControl>(), "card", "selected"),
                Value(SvgControl.CssProperty, "")));

            // Card backgrounds load a fixed SVG asset, scale it uniformly and fade it through a
            // resource-provided opacity mask.
            styles.Add(StyleFor(WithClasses(TypeSelector<SvgControl>(), "card-background"),
                Value(SvgControl.PathProperty, "/Assets/Textures/category_background.svg"),
                Value(SvgControl.StretchProperty, Stretch.Uniform),
                Resource(Visual.OpacityMaskProperty, "CardOpacityMask")));

            // The button named by this class has no padding, no background and no border.
            styles.Add(StyleFor(ButtonWith("sneaky"),
                Value(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Keeps the button invisible on hover by restating the transparent background on the
            // template presenter.
            styles.Add(StyleFor(ButtonPresenter("sneaky", ":pointerover"),
                Value(ContentPresenter.BackgroundProperty, TransparentBrush),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Accent border box pinned to the top-left corner, with its own rounded background and
            // padding.
            styles.Add(StyleFor(WithClasses(TypeSelector<Border>(), "dialog-accent"),
                Value(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                Value(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                Resource(Border.BackgroundProperty, "BrushBackgroundAccent"),
                Value(Border.CornerRadiusProperty, new CornerRadius(8d, 8d, 8d, 8d)),
                Value(Decorator.PaddingProperty, new Thickness(8d, 8d, 8d, 8d))));

            // Vertical-only scrolling: the vertical bar shows on demand, and horizontal scrolling
            // is disabled, so content is sized to the viewport width.
            styles.Add(StyleFor(WithClasses(TypeSelector<ScrollViewer>(), "vertical"),
                Value(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto),
                Value(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled)));

            // Adds a 24-unit right margin to the scrolled content inside these scroll viewers,
            // leaving a gap beside the vertical scrollbar.
            styles.Add(StyleFor(Selectors.Name(InTemplate<ScrollContentPresenter>(WithClasses(TypeSelector<ScrollViewer>(), "vertical")), "PART_ContentPresenter"),
                Value(Layoutable.MarginProperty, new Thickness(0d, 0d, 24d, 0d))));

            // Type selectors match the exact type only, so this does not reach
            // SelectableTextBlock; that type therefore gets its own copy below.
            styles.Add(StyleFor(TypeSelector<TextBlock>(),
                Resource(TextBlock.ForegroundProperty, "BrushTextPrimary"),
                Value(TextBlock.FontSizeProperty, 14d)));

            // Duplicate of the TextBlock defaults, needed because SelectableTextBlock is a
            // subclass and the exact-type match skips it.
            styles.Add(StyleFor(TypeSelector<SelectableTextBlock>(),
                Resource(TextBlock.ForegroundProperty, "BrushTextPrimary"),
                Value(TextBlock.FontSizeProperty, 14d)));

            // Base TextBox look; hover and focus then restyle the template's border element, not
            // the TextBox itself.
            styles.Add(StyleFor(TypeSelector<TextBox>(),
                Resource(TemplatedControl.BackgroundProperty, "BrushBackgroundPrimary"),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextSecondary"),
                Resource(TemplatedControl.BorderBrushProperty, "BrushBorderSubtle"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                Value(TemplatedControl.FontSizeProperty, 14d),
                Value(TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d))));

            // Hover strengthens the border brush on PART_BorderElement inside the TextBox
            // template.
            styles.Add(StyleFor(Selectors.Name(InTemplate<Border>(WithClasses(TypeSelector<TextBox>(), ":pointerover")), "PART_BorderElement"),
                Resource(Border.BackgroundProperty, "BrushBackgroundPrimary"),
                Resource(Border.BorderBrushProperty, "BrushBorderStrong"),
                Value(Border.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Focus thickens the border to 2 units. Because it is added after the hover style, a
            // focused box that is also hovered shows these values.
            styles.Add(StyleFor(Selectors.Name(InTemplate<Border>(WithClasses(TypeSelector<TextBox>(), ":focus")), "PART_BorderElement"),
                Resource(Border.BackgroundProperty, "BrushBackgroundAccent"),
                Resource(Border.BorderBrushProperty, "BrushBorderSelection"),
                Value(Border.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d))));

            // Dialog text boxes are at least 200 wide, left-aligned and kept to a single line.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBox>(), "dialog-text-box"),
                Value(Layoutable.MinWidthProperty, 200d),
                Value(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                Value(TextBox.TextWrappingProperty, TextWrapping.NoWrap)));

            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "heading"),
                Value(TextBlock.FontSizeProperty, 18d),
                Value(TextBlock.FontWeightProperty, FontWeight.SemiBold)));

            // Heading sizes step down from 18 to 16, and both use SemiBold.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "subheading"),
                Value(TextBlock.FontSizeProperty, 16d),
                Value(TextBlock.FontWeightProperty, FontWeight.SemiBold)));

            // Separate copy for SelectableTextBlock because of the exact-type matching.
            styles.Add(StyleFor(WithClasses(TypeSelector<SelectableTextBlock>(), "subheading"),
                Value(TextBlock.FontSizeProperty, 16d),
                Value(TextBlock.FontWeightProperty, FontWeight.SemiBold)));

            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "secondary"),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondary")));

            styles.Add(StyleFor(WithClasses(TypeSelector<SelectableTextBlock>(), "secondary"),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondary")));

            // Added after "secondary", so a secondary block that is also selected uses the
            // selected brush.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "secondary", "selected"),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondarySelected")));

            // Caption text is smaller (12) and uses the secondary brush.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "caption"),
                Value(TextBlock.FontSizeProperty, 12d),
                Resource(TextBlock.ForegroundProperty, "BrushTextSecondary")));

            // Warning text uses the warning accent brush as its foreground.
            styles.Add(StyleFor(WithClasses(TypeSelector<TextBlock>(), "warning"),
                Resource(TextBlock.ForegroundProperty, "BrushAccentWarning")));
        }

        /// <summary>
        /// Adds five styles for one outlined button class: base, icon, hover, disabled and disabled
        /// icon. The accent key serves as both foreground and border, and strokeColor is spliced
        /// into the icon CSS as raw text.
        /// </summary>
        private static void AddOutlinedButton(Styles styles, string buttonClass, string accentKey, string pointerOverBackgroundKey, string strokeColor)
        {
            // Transparent fill with a 1-unit border in the accent brush.
            styles.Add(StyleFor(ButtonWith(buttonClass),
                Value(TemplatedControl.BackgroundProperty, TransparentBrush),
                Resource(TemplatedControl.ForegroundProperty, accentKey),
                Resource(TemplatedControl.BorderBrushProperty, accentKey),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // For example, strokeColor "#EBD546" yields "* { stroke: #EBD546 !important; }".
            styles.Add(StyleFor(ButtonSvg(buttonClass),
                Value(SvgControl.CssProperty, "* { stroke: " + strokeColor + " !important; }")));

            // Only the background changes on hover; the foreground and border repeat the accent
            // key so the base hover style's brushes do not replace them.
            styles.Add(StyleFor(ButtonPresenter(buttonClass, ":pointerover"),
                Resource(ContentPresenter.BackgroundProperty, pointerOverBackgroundKey),
                Resource(ContentPresenter.ForegroundProperty, accentKey),
                Resource(ContentPresenter.BorderBrushProperty, accentKey),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Disabled keeps the accent colours and a transparent background; this variant sets no
            // opacity of its own.
            styles.Add(StyleFor(ButtonPresenter(buttonClass, ":disabled"),
                Value(ContentPresenter.BackgroundProperty, TransparentBrush),
                Resource(ContentPresenter.ForegroundProperty, accentKey),
                Resource(ContentPresenter.BorderBrushProperty, accentKey),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));

            // Disabled icons use the same stroke plus opacity 0.5. This style comes after the icon
            // style for the same class, so it replaces the CSS while disabled.
            styles.Add(StyleFor(ButtonSvg(buttonClass, ":disabled"),
                Value(SvgControl.CssProperty, "* { opacity: 0.5 !important; stroke: " + strokeColor + " !important; }")));
        }

        /// <summary>
        /// Adds three styles for one filled accent class: base, hover and disabled. The base
        /// background comes from backgroundKey, and text always uses the primary brush.
        /// </summary>
        private static void AddAccentButton(Styles styles, string buttonClass, string backgroundKey, string pointerOverBackgroundKey)
        {
            // The zero border thickness removes the 1-unit border set by the base Button style.
            styles.Add(StyleFor(ButtonWith(buttonClass),
                Resource(TemplatedControl.BackgroundProperty, backgroundKey),
                Resource(TemplatedControl.ForegroundProperty, "BrushTextPrimary"),
                Value(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Hover swaps in the pointer-over background key and keeps the border at zero.
            styles.Add(StyleFor(ButtonPresenter(buttonClass, ":pointerover"),
                Resource(ContentPresenter.BackgroundProperty, pointerOverBackgroundKey),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d))));

            // Disabled uses a shared disabled brush and sets opacity back to 1, overriding the
            // 0.25 from the base disabled style added earlier.
            styles.Add(StyleFor(ButtonPresenter(buttonClass, ":disabled"),
                Resource(ContentPresenter.BackgroundProperty, "BrushAccentDisabled"),
                Resource(ContentPresenter.ForegroundProperty, "BrushTextPrimary"),
                Value(ContentPresenter.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)),
                Value(Visual.OpacityProperty, 1d)));
        }

        /// <summary>
        /// Builds the spinner rotation: one full turn per second, repeated forever.
        /// </summary>
        private static Animation CreateSpinAnimation()
        {
            // Linear easing gives constant angular speed; because 360 degrees and 0 are the same
            // orientation, each loop joins the next without a visible jump.
            var animation = new Animation
            {
                Duration = TimeSpan.FromSeconds(1),
                IterationCount = IterationCount.Infinite,
                Easing = new LinearEasing(),
            };

            // Cue 0 is the start of each iteration; the angle there is 0.
            var start = new KeyFrame { Cue = new Cue(0d) };
            start.Setters.Add(new Setter(RotateTransform.AngleProperty, 0d));
            animation.Children.Add(start);

            // Cue 1 is the end of each iteration; the angle there is 360, so each iteration turns
            // the icon through one full circle.
            var end = new KeyFrame { Cue = new Cue(1d) };
            end.Setters.Add(new Setter(RotateTransform.AngleProperty, 360d));
            animation.Children.Add(end);

            return animation;
        }

        /// <summary>
        /// Wraps a selector and its setters into one Style; setters are added in the order given.
        /// </summary>
        private static Style StyleFor(Selector selector, params SetterBase[] setters)
        {
            var style = new Style { Selector = selector };
            // With no setters, the result is a style with a selector and nothing to apply.
            foreach (var setter in setters)
            {
                style.Add(setter);
            }
            return style;
        }

        /// <summary>
        /// OfType with no preceding selector matches controls of exactly type T, not types derived
        /// from it.
        /// </summary>
        private static Selector TypeSelector<T>() => Selectors.OfType(null, typeof(T));

        /// <summary>
        /// Chains one Class selector per name, so every listed class must be present. A name
        /// beginning with ':' such as ":pointerover" is matched against Avalonia's pseudo-classes;
        /// an empty list returns the input selector unchanged.
        /// </summary>
        private static Selector WithClasses(Selector selector, params string[] classes)
        {
            foreach (var name in classes)
            {
                // Each pass wraps the previous selector, so ("card", "selected") matches only
                // controls that have both classes.
                selector = Selectors.Class(selector, name);
            }
            return selector;
        }

        /// <summary>
        /// Matches controls of type T that live inside the template of a control matched by owner.
        /// </summary>
        private static Selector InTemplate<T>(Selector owner) => Selectors.OfType(Selectors.Template(owner), typeof(T));

        /// <summary>
        /// Builds a selector for an exact Button with every given class; with no classes it matches
        /// any Button.
        /// </summary>
        private static Selector ButtonWith(params string[] classes) => WithClasses(TypeSelector<Button>(), classes);

        /// <summary>
        /// For example, ("card", ":pointerover") targets the ContentPresenter in the template of a
        /// hovered Button that has the "card" class.
        /// </summary>
        private static Selector ButtonPresenter(params string[] classes) => InTemplate<ContentPresenter>(ButtonWith(classes));

        /// <summary>
        /// Descendant matches an Svg at any depth below the button, so icons placed in the button's
        /// content are styled as well.
        /// </summary>
        private static Selector ButtonSvg(params string[] classes) =>
            Selectors.OfType(Selectors.Descendant(ButtonWith(classes)), typeof(SvgControl));

        /// <summary>
        /// Fixed value setter; the same value instance is shared by every control the style
        /// matches.
        /// </summary>
        private static Setter Value(AvaloniaProperty property, object value) => new Setter(property, value);

        /// <summary>
        /// Dynamic resource setter: the key is resolved at runtime from the styled control's
        /// resource scope, so the property follows later changes to that resource.
        /// </summary>
        private static Setter Resource(AvaloniaProperty property, string key) =>
            new Setter(property, new DynamicResourceExtension(key));
    }
}
