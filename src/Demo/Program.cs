/*
 * Builds two sets of position and velocity values and five tuning numbers, passes them to
 * Targeting.Intercept, then prints each row of the returned array before waiting for a key.
 */
using System;
using GuidanceSystem;

namespace Demo
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            double tX = 1000.0;
            double tY = -2000.0;
            double tZ = 0.0;
            double tVX = -3000.0;
            double tVY = 8000.0;
            double tVZ = 0.0;

            double mX = 3000.0;
            double mY = -9000.0;
            double mZ = 0.0;
            double mVX = 0.0;
            double mVY = 0.0;
            double mVZ = 0.0;

            double MaxAccel = 75.0;
            double StartSpeed = 1000.0;
            double StartDistance = 50.0;
            int BurnTime = 6000;
            double Tolerance = 1.0;

            double[,] launchVectors;
            // Intercept assigns launchVectors through its out parameter before the loop reads its
            // row count.
            Targeting.Intercept(0.0, 0.0, 0.0, tVX, tVY, tVZ, tX, tY, tZ, mVX, mVY, mVZ, mX, mY, mZ, MaxAccel, StartSpeed, StartDistance, BurnTime, Tolerance, out launchVectors);


            Console.WriteLine("All posible launch vectors (sorted from fastest to slowest):");
            Console.WriteLine("----------------------");
            // With zero rows only the header prints; i + 1 gives 1-based labels, so row 0 prints
            // X1, Y1, Z1 from columns 0 to 2.
            for (int i = 0; i != launchVectors.GetLength(0); ++i)
            {
                Console.WriteLine("X" + (i + 1) + ": " + launchVectors[i, 0]);
                Console.WriteLine("Y" + (i + 1) + ": " + launchVectors[i, 1]);
                Console.WriteLine("Z" + (i + 1) + ": " + launchVectors[i, 2]);
                Console.WriteLine("----------------------");
            }

            Console.WriteLine("Press any key to exit");
            // Passing true keeps the pressed key from echoing to the console.
            Console.ReadKey(true);
        }
    }
}
