using AwesomeCharts;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Start run in the editor as well, so the price labels also show while
/// editing the scene.
/// </summary>
[ExecuteInEditMode]
public class CustomAxisValueFormatterExample : MonoBehaviour {
    public BarChart barChart; // This assigned in Editor.

    private void Start() {
        SetupCustomValueFormatter();
    }

    /// <summary>
    /// Setup custom value formatter. 
    /// </summary>
    private void SetupCustomValueFormatter() {
        if (barChart == null) {
            return;
        }
        barChart.CustomVerticalAxisValueFormatter = new PriceValueFormatter();
    }

    /// <summary>
    /// Custom Axis Value Formatter that formats values as prices.
    /// </summary>
    class PriceValueFormatter : AxisValueFormatter {
        public string FormatAxisValue(int index, float value, float minValue, float maxValue) {
            // Zero decimals gives the format "F0", so a value of 12.6 is shown as "13 $".
            var numDecimals = 0;
            return value.ToString("F" + numDecimals.ToString()) + " $";
        }
    }
}
