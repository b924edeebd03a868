using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml {
    public partial class StylesLoader {
        /// <summary>
        /// Adds the brushes BrushFactory builds to the given resources; their colours are looked up
        /// in the resource node they are added to.
        /// </summary>
        public static void PopulateResources(IResourceNode node, IResourceDictionary resources) {
            var serviceProvider = new ParentStack(node);
            resources["BrushBorderAccent"] = BrushFactory.BuildColorBorderAccentBrush(serviceProvider);
            resources["BrushBorderSubtle"] = BrushFactory.BuildColorBorderSubtleBrush(serviceProvider);
            resources["BrushBorderSubtleGradient"] = BrushFactory.BuildColorBorderSubtleGradientBrush(serviceProvider);
            resources["BrushBorderStrong"] = BrushFactory.BuildColorBorderStrongBrush(serviceProvider);
            resources["BrushBorderStrongGradient"] = BrushFactory.BuildColorBorderStrongGradientBrush(serviceProvider);
            resources["BrushBorderSelection"] = BrushFactory.BuildColorBorderSelectionBrush(serviceProvider);
            resources["BrushBorderSelectionGradient"] = BrushFactory.BuildColorBorderSelectionGradientBrush(serviceProvider);
            resources["BrushAccentGreen"] = BrushFactory.BuildAccentGreenGradientBrush(serviceProvider);
            resources["BrushAccentGreenPointerOver"] = BrushFactory.BuildAccentGreenPointerOverGradientBrush(serviceProvider);
            resources["BrushAccentYellow"] = BrushFactory.BuildAccentYellowGradientBrush(serviceProvider);
            resources["BrushAccentYellowPointerOver"] = BrushFactory.BuildAccentYellowPointerOverGradientBrush(serviceProvider);
            resources["BrushAccentBlue"] = BrushFactory.BuildAccentBlueGradientBrush(serviceProvider);
        }

        private sealed class ParentStack(IResourceNode node) : IServiceProvider, IAvaloniaXamlIlParentStackProvider {
            public IEnumerable<object> Parents => [node];

            public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }
    }
}
