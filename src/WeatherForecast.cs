/*
 * A forecast whose Fahrenheit value is computed, truncating toward zero; for example, 25 °C gives
 * 32 + 45 = 77.
 */
using System;

namespace melsafen
{
    public class WeatherForecast
    {
        public DateTime Date { get; set; }

        public int TemperatureC { get; set; }

        public int TemperatureF => 32 + (int)(TemperatureC * 1.8);

        public string Summary { get; set; }
    }
}
