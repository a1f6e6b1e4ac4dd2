/*
 * Declares Enum_Answer, the five answer letters A to E, numbered 0 to 4 in declared order.
 */
using Autofac;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using BrireRel.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace BrireRel.CustomControls
{
    public enum Enum_Answer { A, B, C, D, E };

}
