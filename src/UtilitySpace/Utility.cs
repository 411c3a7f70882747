/*
 * Converts temperatures between Celsius and Fahrenheit; each function undoes the other, e.g. 100
 * °C gives 212 °F.
 */
namespace Norvetor.MBox.UtilitySpace
{
    public static class Utility
    {
        public static double ConvertCelsiusToFahrenheit(double celsius)
        {
            return celsius * 9 / 5 + 32;
        }

        public static double ConvertFahrenheitToCelsius(double fahrenheit)
        {
            return (fahrenheit - 32) * 5 / 9;
        }
    }
}
