// Does the Xamarin.Forms Android host's part for the two renderers, on the stand-in of Android:
// registers them from their assembly's ExportRenderer attributes, gets each element's renderer from
// that registration, hands it its element and prints what comes out.
// Arguments: the rounded box's colour, corner radius, width and height (default #FF0000 10 100 40).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BrireRel.CustomControls;
using BrireRel.Droid;
using BrireRel.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Canvas = Android.Graphics.Canvas;

string Arg(int i, string fallback) => args.Length > i ? args[i] : fallback;
double Number(int i, string fallback) => double.Parse(Arg(i, fallback), CultureInfo.InvariantCulture);

using var phone = new Phone(); // Forms.Init's part: the platform services ConstantValue needs
Registrar.RegisterRenderers(typeof(NoBorderPickerDroidRenderer).Assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());

var box = new LocalRoundedBoxView { Color = Color.FromHex(Arg(0, "#FF0000")), CornerRadius = Number(1, "10") };
var boxRenderer = Registrar.Registered.GetHandlerForObject<BoxRenderer>(box);
boxRenderer.SetElement(box);
box.Layout(new Rectangle(0, 0, Number(2, "100"), Number(3, "40")));
var canvas = new Canvas();
boxRenderer.DrawFromParent(canvas);
Console.WriteLine($"{box.GetType().Name} {box.Width} x {box.Height}, corner radius {box.CornerRadius}: {boxRenderer.GetType().Name} drew");
foreach (var (rect, rx, ry, paint) in canvas.RoundRects)
	Console.WriteLine($"  a round rect ({rect.Left}, {rect.Top}, {rect.Right}, {rect.Bottom}) px, radius {rx} x {ry} px, colour {paint.Color}");

var picker = new NoBorderPicker();
var pickerRenderer = Registrar.Registered.GetHandlerForObject<PickerRenderer>(picker);
pickerRenderer.SetElement(picker);
Console.WriteLine($"{picker.GetType().Name}: {pickerRenderer.GetType().Name} set text colour {pickerRenderer.Control.TextColor}, background {pickerRenderer.Control.BackgroundColor}");
