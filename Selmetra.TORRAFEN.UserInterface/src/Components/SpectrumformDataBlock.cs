/*
 * Plain data holder with public Max and Min floats and an inited flag, with no behaviour of its
 * own.
 */
using System;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SpectrumformDataBlock
    {
        public float Max;
        public float Min;
        public Boolean inited;
    }
}
