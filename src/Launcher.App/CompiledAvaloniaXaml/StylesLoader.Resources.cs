using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml {
    public partial class StylesLoader {
        /// <summary>
        /// Adds the brushes XamlClosure_2 builds to the given resources; their colours are looked up
        /// in the resource node they are added to.
        /// </summary>
        public static void PopulateResources(IResourceNode node, IResourceDictionary resources) {
            var serviceProvider = new ParentStack(node);
            resources["BrushBorderAccent"] = XamlClosure_2.BuildColorBorderAccentBrush(serviceProvider);
            resources["BrushBorderSubtle"] = XamlClosure_2.BuildColorBorderSubtleBrush(serviceProvider);
            resources["BrushBorderSubtleGradient"] = XamlClosure_2.BuildColorBorderSubtleGradientBrush(serviceProvider);
            resources["BrushBorderStrong"] = XamlClosure_2.BuildColorBorderStrongBrush(serviceProvider);
            resources["BrushBorderStrongGradient"] = XamlClosure_2.BuildColorBorderStrongGradientBrush(serviceProvider);
            resources["BrushBorderSelection"] = XamlClosure_2.BuildColorBorderSelectionBrush(serviceProvider);
            resources["BrushBorderSelectionGradient"] = XamlClosure_2.BuildColorBorderSelectionGradientBrush(serviceProvider);
            resources["BrushAccentGreen"] = XamlClosure_2.BuildAccentGreenGradientBrush(serviceProvider);
            resources["BrushAccentGreenPointerOver"] = XamlClosure_2.BuildAccentGreenPointerOverGradientBrush(serviceProvider);
            resources["BrushAccentYellow"] = XamlClosure_2.BuildAccentYellowGradientBrush(serviceProvider);
            resources["BrushAccentYellowPointerOver"] = XamlClosure_2.BuildAccentYellowPointerOverGradientBrush(serviceProvider);
            resources["BrushAccentBlue"] = XamlClosure_2.BuildAccentBlueGradientBrush(serviceProvider);
        }

        private sealed class ParentStack(IResourceNode node) : IServiceProvider, IAvaloniaXamlIlParentStackProvider {
            public IEnumerable<object> Parents => [node];

            public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }
    }
}
