/*
 * Holds a temperature in Celsius; 100 °C gives 212 °F.
 */
namespace Units
{
    public struct Temperature
    {
        public double Celsius { get; }
        public Temperature(double celsius) { Celsius = celsius; }

        public double Fahrenheit { get { return Celsius * 9.0 / 5.0 + 32.0; } }
    }
}
