/*
 * Returns the first of two g-sensor implementations whose Create succeeds; an exception moves on
 * to the next, and null means neither worked.
 */
using System;

namespace Sensors
{
    public static class GSensorFactory
    {
        public static IGSensor CreateGSensor()
        {
            try
            {
                return SamsungGSensor.Create();
            }
            catch (Exception)
            { }
            try
            {
                return HTCGSensor.Create();
            }
            catch (Exception)
            { }
            return null;
        }
    }
}
