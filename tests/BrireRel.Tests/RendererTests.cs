/*
 * Runs the Android renderers for the rounded box and the borderless picker directly and checks the
 * drawn shapes and colours. It also checks that the assembly's ExportRenderer attributes map each
 * control to its renderer.
 */
using System.Reflection;
using BrireRel.CustomControls;
using BrireRel.Droid;
using BrireRel.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using AColor = Android.Graphics.Color;
using Canvas = Android.Graphics.Canvas;

namespace BrireRel.Tests;

/// <summary>The Android renderers, run through their own code on the stand-in of Android.</summary>
public class RendererTests
{
    [Fact]
    public void RoundedBoxIsDrawnAsARoundRectInItsColourWithTheRadiusInPixels()
    {
        var box = new LocalRoundedBoxView { Color = Color.Red, CornerRadius = 10 };
        var renderer = new LocalRoundedBoxViewDroidRenderer();
        renderer.SetElement(box);
        // Laying out 100 by 40 units must invalidate the view, which has drawing enabled.
        box.Layout(new Rectangle(0, 0, 100, 40));
        Assert.False(renderer.WillNotDraw);
        Assert.True(renderer.IsInvalidated);

        var canvas = new Canvas();
        // DrawFromParent records its draw calls on the canvas, and exactly one round rect must
        // result.
        renderer.DrawFromParent(canvas);

        var (rect, rx, ry, paint) = Assert.Single(canvas.RoundRects);
        // The asserts expect three pixels per unit: 100 by 40 becomes 300 by 120, and a radius of
        // 10 becomes 30 on both axes.
        Assert.Equal((0f, 0f, 300f, 120f), (rect.Left, rect.Top, rect.Right, rect.Bottom));
        Assert.Equal(30f, rx);
        Assert.Equal(30f, ry);
        Assert.Equal(new AColor(255, 0, 0, 255), paint.Color);
        Assert.True(paint.AntiAlias);
    }

    [Fact]
    public void NoBorderPickerHasGrayTextOnWhite()
    {
        using var phone = new Phone(); // ConstantValue needs the platform services
        var renderer = new NoBorderPickerDroidRenderer();
        renderer.SetElement(new NoBorderPicker());

        Assert.Equal(new AColor(0xAA, 0xAA, 0xAA, 0xFF), renderer.Control.TextColor);
        Assert.Equal(new AColor(0xFF, 0xFF, 0xFF, 0xFF), renderer.Control.BackgroundColor);
    }

    [Fact]
    public void RenderersAreRegisteredByTheAssemblysExportRendererAttributes()
    {
        // Registering only the attributes the renderer assembly declares shows that the mapping
        // comes from them.
        Registrar.RegisterRenderers(typeof(NoBorderPickerDroidRenderer).Assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());

        Assert.Equal(typeof(LocalRoundedBoxViewDroidRenderer), Registrar.Registered.GetHandlerType(typeof(LocalRoundedBoxView)));
        Assert.Equal(typeof(NoBorderPickerDroidRenderer), Registrar.Registered.GetHandlerType(typeof(NoBorderPicker)));
    }
}
