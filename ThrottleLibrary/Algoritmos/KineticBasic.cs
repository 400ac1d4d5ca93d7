/*
 * Computes kinetic scrolling. While a finger drags, NewPosition records positions and derives a
 * speed from the distance moved over the elapsed tick time. After release, GetNextPosition is
 * called repeatedly; each call multiplies the speed by the deceleration factor and reports whether
 * motion continues. Start must come first, to reset the clock, position and speed; Stop only sets
 * the stopped flag.
 */
using System;
using ThrottleLibrary.Util;
using System.Windows.Forms;

namespace ThrottleLibrary.Algoritmos
{
    public class KineticBasic
    {
        /// <summary>
        /// Per-step multiplier: at 0.7, a speed of 10 becomes 7, then 4.9, then 3.43.
        /// </summary>
        double deceleration = 0.7;
        /// <summary>
        /// Tick count of the previous time sample; every TakeTimeDif call replaces it.
        /// </summary>
        double anttime = 0;
        double speed = 0;
        double x = 0;
        public bool stopped = false;
        /// <summary>
        /// Divisor on the elapsed time in NewPosition; at 1 it has no effect.
        /// </summary>
        double timediffactor = 1;
        bool logFirstStep = true;

        public KineticBasic() 
        {
        }

        /// <summary>
        /// Gets the next position for this movement.
        /// </summary>
        /// <param name="pos">Current position</param>
        /// <param name="continuar">Whether the motion continues</param>
        /// <returns>The new position of the movement.</returns>
        public long GetNextPosition(long pos, out bool continuar)
        {
            // Milliseconds since the previous sample, as counted by GetTickCount.
            double timeDiff = TakeTimeDif();
            // +1 or -1, the direction of the current speed.
            double sign = System.Math.Abs(speed) / speed;

            if (logFirstStep)
            {
                logFirstStep = !logFirstStep;
                System.Diagnostics.Debug.WriteLine("" + speed + "" + sign * deceleration * timeDiff);
            }

            // The quadratic term is multiplied by zero, so x is just pos plus speed times elapsed
            // time.
            x = (pos + speed * timeDiff - 0 * sign * deceleration * System.Math.Pow(timeDiff, 2));
            // Decays the speed once per call, however much time has passed.
            speed *= deceleration;
            // The speed is set to zero once shifting it by 0.1 towards zero changes its sign, which
            // ends the motion.
            if(sign != System.Math.Abs(speed-sign*0.1)/(speed-sign*0.1))
                speed = 0;
            continuar = speed != 0;
            if (!continuar)
            {
                Stop();
            }

            // Returns the negated displacement. For example, a speed of 0.5 over 20 ms gives x =
            // pos + 10, and the method returns -10.
            return (long)(-(x - pos));
        }

        private double TakeTimeDif()
        {
            double timeDiff = PlatformAPIs.GetTickCount() - anttime;
            anttime = PlatformAPIs.GetTickCount();
            return timeDiff;
        }

        public void NewPosition(long x)
        {
            // A repeated report of the same position leaves speed and time untouched.
            if (this.x == x)
                return;
            // Speed is the old position minus the new one, divided by the elapsed milliseconds (at
            // least 1, to avoid dividing by zero). Moving from 100 to 60 in 20 ms gives (100 - 60)
            // / 20 = 2.
            double newSpeed = (this.x - x) / (System.Math.Max(TakeTimeDif(), 1) / timediffactor);
            // Both terms are multiplied by zero, so speed becomes 0. The sign check below then
            // always adopts newSpeed, which is non-zero because the position changed.
            speed = 0 * newSpeed + 0 * speed;

            if (System.Math.Sign(newSpeed) != System.Math.Sign(speed))
                speed = newSpeed;

            this.x = x;
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Start(long x)
        {
            stopped = false;
            // Resetting the clock here stops the first NewPosition from measuring time since an
            // earlier gesture.
            anttime = PlatformAPIs.GetTickCount();
            this.x = x;
            speed = 0;
        }
    }
}
