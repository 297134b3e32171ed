/*
 * Keeps the obsolete SO_PentagramDataset name working by inheriting SO_LineChartDataset unchanged.
 */
using System;

namespace TALLELIX.UIModule.Pentagram
{
    [Obsolete("Use TALLELIX.UIModule.LineChart.SO_LineChartDataset", false)]
    public class SO_PentagramDataset : TALLELIX.UIModule.LineChart.SO_LineChartDataset
    {
    }
}
