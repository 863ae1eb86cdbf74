// Stand-in for the asset-store UI packages the scripts use: the UIWidgets calendar and time picker, the
// UI.Dates namespace and the AwesomeCharts bar chart with its axis value formatter.
using System;
using System.Globalization;
using UnityEngine;

namespace UIWidgets.Styles
{
    public class Style : ScriptableObject { }
}

namespace UIWidgets
{
    using UIWidgets.Styles;

    public class Calendar : MonoBehaviour
    {
        public CultureInfo Culture = CultureInfo.InvariantCulture;
        public DateTime Date;
        public Style style;
        public void SetStyle(Style s) => style = s;
    }

    public class Time24 : MonoBehaviour
    {
        public TimeSpan Time;
        public Style style;
        public void SetStyle(Style s) => style = s;
    }
}

namespace UI.Dates
{
    public enum DateFormat { Short, Long }
}

namespace AwesomeCharts
{
    public interface AxisValueFormatter
    {
        string FormatAxisValue(int index, float value, float minValue, float maxValue);
    }

    /// <summary>Shows its vertical axis labels, from 0 to maxValue in steps, through the custom formatter when one is set.</summary>
    public class BarChart : MonoBehaviour
    {
        public AxisValueFormatter CustomVerticalAxisValueFormatter;
        public float maxValue = 100;
        public int linesCount = 5;

        public string[] verticallabels()
        {
            var labels = new string[linesCount];
            for (int i = 0; i < linesCount; i++)
            {
                float v = maxValue * i / (linesCount - 1);
                labels[i] = CustomVerticalAxisValueFormatter != null ? CustomVerticalAxisValueFormatter.FormatAxisValue(i, v, 0, maxValue) : v.ToString(CultureInfo.InvariantCulture);
            }
            return labels;
        }
    }
}
