/*
 * Computes intercept times and aim directions for a projectile chasing a target with constant
 * acceleration, working relative to the shooter. Intercept builds two quartics in time, each the
 * squared target distance minus the squared projectile travel: one for the powered phase up to rbt
 * and one for the coasting phase after it. It solves both with rootsOf, a closed-form solver that
 * steps down to cubic, quadratic or linear. Roots in the matching phase, plus stationary points
 * with a small enough residual, become sorted hit times, and each time gets a unit aim vector. The
 * two finite-difference helpers estimate acceleration and velocity from three evenly spaced
 * position samples.
 */
using System;
using System.Collections.Generic;

namespace GuidanceSystem
{
    public static class Targeting
    {
        /// <summary>
        /// Second difference of three samples one step apart, in units per step squared. For
        /// samples 0, 1, 4 (p = t²) it gives 0 - 2 + 4 = 2.
        /// </summary>
        public static double CalculateAcceleration(double PAtTMinus2, double PAtTMinus1, double PAtTMinus0)
        {
            return PAtTMinus2 - 2 * PAtTMinus1 + PAtTMinus0;
        }

        /// <summary>
        /// Three-point backward difference, (p(t-2) - 4p(t-1) + 3p(t)) / 2, for the newest sample.
        /// For samples 0, 1, 4 of p = t² it gives 0 - 2 + 6 = 4, the exact slope 2t at t = 2.
        /// </summary>
        public static double CalculateVelocity(double PAtTMinus2, double PAtTMinus1, double PAtTMinus0)
        {
            return PAtTMinus2 / 2 - 2 * PAtTMinus1 + 3 * PAtTMinus0 / 2;
        }

        public static bool Intercept(
            double tax, double tay, double taz,
            double tvx, double tvy, double tvz,
            double tpx, double tpy, double tpz,
            double svx, double svy, double svz,
            double spx, double spy, double spz,
            double pam, double pvm, double ppm,
            int rbt, double tolerance,
            out double[,] vectors)
        {
            return Intercept(tax, tay, taz, tvx, tvy, tvz, tpx, tpy, tpz, svx, svy, svz, spx, spy, spz, pam, pvm, ppm, rbt, tolerance, out vectors, out _);
        }

        /// <summary>
        /// Returns true when at least one hit time was found; vectors then has one row per entry of
        /// tui, in the same ascending order. On false, tui is empty and vectors holds fallback
        /// directions ranked by smallest residual.
        /// </summary>
        public static bool Intercept(
            double tax, double tay, double taz,
            double tvx, double tvy, double tvz,
            double tpx, double tpy, double tpz,
            double svx, double svy, double svz,
            double spx, double spy, double spz,
            double pam, double pvm, double ppm,
            int rbt, double tolerance,
            out double[,] vectors, out double[] tui)
        {
            // Target motion becomes relative to the shooter. Shooter velocity itself stays
            // unchanged, because it is reused below as the aim direction.
            tvx -= svx;
            tvy -= svy;
            tvz -= svz;
            tpx -= spx;
            tpy -= spy;
            tpz -= spz;

            // Tolerance is kept at 1 or more, and rbt becomes a non-negative phase boundary. With
            // rbt at 0 there is no powered phase, so pam is dropped and the coast speed below
            // reduces to pvm.
            if (tolerance < 1) tolerance = 1;
            if (rbt < 0) rbt = 0;
            if (rbt == 0) pam = 0;

            /* Quartic equation of the form Ax^4 + Bx^3 + Cx^2 + Dx + E = 0 */
            double A = 0.25 * (tax * tax + tay * tay + taz * taz);
            // A through E are the coefficients of |0.5·a·t² + v·t + p|², the squared relative
            // target distance at time t.
            double B = tax * tvx + tay * tvy + taz * tvz;
            double C = tvx * tvx + tax * tpx + tvy * tvy + tay * tpy + tvz * tvz + taz * tpz;
            double D = 2 * (tvx * tpx + tvy * tpy + tvz * tpz);
            double E = tpx * tpx + tpy * tpy + tpz * tpz;

            // Subtracting the square of 0.5·pam·t² + pvm·t + ppm gives the powered-phase quartic,
            // which is zero when that travel equals the target distance.
            double Aw = A - 0.25 * pam * pam;
            double Bw = B - 0.5 * 2 * pam * pvm;
            double Cw = C - 0.5 * (2 * pam * ppm + 2 * pvm * pvm);
            double Dw = D - 0.5 * 2 * 2 * pvm * ppm;
            double Ew = E - 0.25 * 4 * ppm * ppm;

            double At = A;
            double Bt = B;
            // Coasting keeps speed u = pam·rbt + pvm from the distance reached at rbt, so travel
            // is u·t + ppm - 0.5·pam·rbt², and that square is subtracted.
            double Ct = C - 2 * (pam * pam * rbt * rbt + 2 * pam * pvm * rbt + pvm * pvm) / 2;
            double Dt = D + pam * pam * rbt * rbt * rbt + pam * pvm * rbt * rbt - 2 * (pam * rbt + pvm) * ppm;
            double Et = E - (pam * pam * rbt * rbt * rbt * rbt - 4 * pam * ppm * rbt * rbt + 4 * ppm * ppm) / 4;

            // rtw and rtt are roots of each quartic's derivative, that is, its stationary points.
            List<double>
                burnHits = rootsOf(Aw, Bw, Cw, Dw, Ew),
                rtw = rootsOf(0, 4 * Aw, 3 * Bw, 2 * Cw, Dw),
                coastHits = rootsOf(At, Bt, Ct, Dt, Et),
                rtt = rootsOf(0, 4 * At, 3 * Bt, 2 * Ct, Dt),
                roots = new List<double>();
            // Roots are kept only inside their own phase: powered roots in [0, rbt], coast roots
            // above rbt. Contains compares exactly, so only identical times are deduplicated.
            foreach (double n in burnHits)
                if (n >= 0 && n <= rbt && !roots.Contains(n)) roots.Add(n);
            foreach (double n in coastHits)
                if (n > rbt && !roots.Contains(n)) roots.Add(n);
            // A stationary point also counts as a hit when the quartic's absolute value there is
            // within tolerance, which covers grazing approaches that never cross zero.
            foreach (double n in rtw)
                if (tolerance >= Math.Abs(Aw * n * n * n * n + Bw * n * n * n + Cw * n * n + Dw * n + Ew) && n >= 0 && n <= rbt && !roots.Contains(n)) roots.Add(n);
            foreach (double n in rtt)
                if (tolerance >= Math.Abs(At * n * n * n * n + Bt * n * n * n + Ct * n * n + Dt * n + Et) && n > rbt && !roots.Contains(n)) roots.Add(n);

            roots.Sort();
            // tui is captured before the fallback runs, so it stays empty whenever SUCCESS is
            // false.
            tui = roots.ToArray();
            bool SUCCESS = roots.Count != 0;

            if (!SUCCESS)
            {
                // Fallback candidates are the in-phase stationary points plus time 0, each scored
                // by its phase quartic's absolute value.
                List<double>
                    rtw2 = new List<double>(),
                    rtt2 = new List<double>();
                foreach (double n in rtw)
                    if (n >= 0 && n <= rbt && !rtw2.Contains(n)) rtw2.Add(n);
                rtw2.Add(0);
                foreach (double n in rtt)
                    if (n > rbt && !rtt2.Contains(n)) rtt2.Add(n);
                double[] ne = new double[rtw2.Count + rtt2.Count];
                double[] x = new double[rtw2.Count + rtt2.Count];
                for (int i = 0; i < rtw2.Count; i++)
                {
                    ne[i] = Math.Abs(Aw * rtw2[i] * rtw2[i] * rtw2[i] * rtw2[i] + Bw * rtw2[i] * rtw2[i] * rtw2[i] + Cw * rtw2[i] * rtw2[i] + Dw * rtw2[i] + Ew);
                    x[i] = rtw2[i];
                }
                for (int i = 0; i < rtt2.Count; i++)
                {
                    ne[rtw2.Count + i] = Math.Abs(At * rtt2[i] * rtt2[i] * rtt2[i] * rtt2[i] + Bt * rtt2[i] * rtt2[i] * rtt2[i] + Ct * rtt2[i] * rtt2[i] + Dt * rtt2[i] + Et);
                    x[rtw2.Count + i] = rtt2[i];
                }
                // Sorting residuals with the times as paired items orders candidates from closest
                // miss to farthest.
                Array.Sort(ne, x);
                roots.AddRange(x);
            }

            vectors = new double[roots.Count, 3];
            for (int i = 0; i < roots.Count; i++)
            {
                double vx, vy, vz;
                // With no pam or pvm there is no travel model to lead with, so every row uses the
                // shooter's velocity instead of the predicted target position.
                if (pam == 0 && pvm == 0)
                { vx = svx; vy = svy; vz = svz; }
                else
                {
                    vx = 0.5 * tax * roots[i] * roots[i] + tvx * roots[i] + tpx;
                    vy = 0.5 * tay * roots[i] * roots[i] + tvy * roots[i] + tpy;
                    vz = 0.5 * taz * roots[i] * roots[i] + tvz * roots[i] + tpz;
                }
                double n = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                if (n < double.Epsilon) n = 1; // avoid dividing by zero
                vectors[i, 0] = vx / n;
                vectors[i, 1] = vy / n;
                vectors[i, 2] = vz / n;
            }

            return SUCCESS;
        }

        /* Solve for quartic equation of the form Ax^4 + Bx^3 + Cx^2 + Dx + E = 0 */
        private static List<double> rootsOf(double A, double B, double C, double D, double E)
        {
            // Returns the real roots in ascending order. Each exactly-zero leading coefficient
            // drops the degree, so passing A = 0 solves a cubic.
            List<double> roots = new List<double>();

            if (A == 0)
            {
                /* Solve for cubic equation of the form Bx^3 + Cx^2 + Dx + E = 0 */
                if (B == 0)
                {
                    /* Solve for quadratic equation of the form Cx^2 + Dx + E = 0 */
                    if (C == 0)
                    {
                        if (D == 0)
                        {
                            // With all coefficients zero every x satisfies the equation, and 0 is
                            // returned for it.
                            if (E == 0) roots.Add(0);
                        }
                        else roots.Add(-E / D);
                    }
                    else roots.AddRange(new double[] { (-D + Math.Sqrt(D * D - 4 * C * E)) / (2 * C), (-D - Math.Sqrt(D * D - 4 * C * E)) / (2 * C) });
                }
                else
                {
                    /* Solve for cubic equation of the form x^3 + Cx^2 + Dx + E = 0 */
                    C /= B; D /= B; E /= B;
                    // Made monic, then depressed with x = t - C/3 into t³ + p·t + q. The
                    // discriminant d selects one real root (d > 0) or three.
                    double p = (3 * D - C * C) / 3,
                           q = (2 * C * C * C - 9 * C * D + 27 * E) / 27,
                           d = q * q / 4 + p * p * p / 27;
                    if (d > 0)
                    {
                        double s = -q / 2 + Math.Sqrt(d), f, g;
                        // Signed real cube root, because Math.Pow gives NaN for a negative base
                        // with a fractional exponent.
                        f = s < 0 ? -Math.Pow(-s, 1.0 / 3) : Math.Pow(s, 1.0 / 3);
                        s = -q / 2 - Math.Sqrt(d);
                        g = s < 0 ? -Math.Pow(-s, 1.0 / 3) : Math.Pow(s, 1.0 / 3);
                        roots.Add(f + g - C / 3);
                    }
                    else
                    {
                        // Trigonometric form, where r = sqrt(-p³/27). For x³ - 6x² + 11x - 6: p =
                        // -1, q = 0, d = -1/27, cr = 1/√3, k = π/6, giving 3, 1 and 2.
                        double r = Math.Sqrt(q * q / 4 - d), cr, k;
                        cr = r < 0 ? -Math.Pow(-r, 1.0 / 3) : Math.Pow(r, 1.0 / 3);
                        k = Math.Acos(-q / (2 * r)) / 3;
                        roots.AddRange(new double[] { 2 * cr * Math.Cos(k) - C / 3, -cr * (Math.Cos(k) + Math.Sqrt(3) * Math.Sin(k)) - C / 3, -cr * (Math.Cos(k) - Math.Sqrt(3) * Math.Sin(k)) - C / 3 });
                    }
                    // When p = q = 0 the sum is zero and the cubic is (x + C/3)³, so all three
                    // roots become the real cube root of -E.
                    if (p + q + d == 0)
                    {
                        double s = E < 0 ? Math.Pow(-E, 1.0 / 3) : -Math.Pow(E, 1.0 / 3);
                        roots.Clear();
                        roots.AddRange(new double[] { s, s, s });
                    }
                }
            }
            else
            {
                /* Solve quartic equation of the form x^4 + Bx^3 + Cx^2 + Dx + E = 0 */
                B /= A; C /= A; D /= A; E /= A;
                // The monic quartic is depressed with x = y - B/4 to y⁴ + p·y² + q·y + r. P, Q, R
                // form the resolvent cubic z³ + P·z² + Q·z + R, and a, b, d depress it as in the
                // cubic branch.
                double p = C - 3d * B * B / 8d,
                       q = D + B * B * B / 8d - B * C / 2d,
                       r = E - 3d * B * B * B * B / 256d + B * B * C / 16d - B * D / 4d,
                       P = p / 2d,
                       Q = (p * p - 4d * r) / 16d,
                       R = q * q / (-64d);
                double a = (3d * Q - P * P) / 3,
                       b = (2 * P * P * P - 9 * P * Q + 27 * R) / 27d,
                       d = b * b / 4 + a * a * a / 27,
                       m1, n1, m2 = 0d, n2 = 0d;
                if (d > 0)
                {
                    double s = -b / 2 + Math.Sqrt(d), f, g;
                    f = s < 0 ? -Math.Pow(-s, 1.0 / 3) : Math.Pow(s, 1.0 / 3);
                    s = -b / 2 - Math.Sqrt(d);
                    g = s < 0 ? -Math.Pow(-s, 1.0 / 3) : Math.Pow(s, 1.0 / 3);
                    // One real resolvent root m1, plus a complex pair with real part n1 (equal to
                    // n2) and imaginary part m2.
                    m1 = f + g - P / 3;
                    n1 = (f + g) / -2 - P / 3;
                    m2 = (f - g) / 2 * Math.Sqrt(3);
                    n2 = (f + g) / -2 - P / 3;
                }
                else
                {
                    double s = Math.Sqrt(b * b / 4d - d), cr, k;
                    cr = s < 0 ? -Math.Pow(-s, 1.0 / 3) : Math.Pow(s, 1.0 / 3);
                    k = Math.Acos(-b / (2 * s)) / 3;
                    m1 = 2 * cr * Math.Cos(k) - P / 3;
                    n1 = -cr * (Math.Cos(k) + Math.Sqrt(3) * Math.Sin(k)) - P / 3;
                    m2 = 0;
                    n2 = -cr * (Math.Cos(k) - Math.Sqrt(3) * Math.Sin(k)) - P / 3;
                }
                // Resolvent triple root, set to the real cube root of -R.
                if (a + b + d == 0)
                {
                    double s = R < 0 ? Math.Pow(-R, 1.0 / 3) : -Math.Pow(R, 1.0 / 3);
                    m1 = s;
                    n1 = s;
                    m2 = 0;
                    n2 = s;
                }
                // Quartic roots are y = ±b1 ± b2 ± s2, built from square roots of the resolvent
                // roots, with s2 chosen so that b1·b2·s2 = -q/8.
                if (d <= 0)
                {
                    int x = 0;
                    double[] s = new double[] { m1, n1, n2 };
                    Array.Sort(s);
                    // b1 and b2 default to the roots of the middle and largest values. Flags 1, 2
                    // and 4 in x mark m1, n1 and n2 as zero after rounding to 13 places, and the
                    // pair totals 3, 5 and 6 reassign b1.
                    double b1 = Math.Sqrt(s[1]), b2 = Math.Sqrt(s[2]);
                    if (Math.Round(m1, 13) == 0) { b1 = Math.Sqrt(n1); b2 = Math.Sqrt(n2); x = 1; }
                    if (Math.Round(n1, 13) == 0) { b1 = Math.Sqrt(m1); b2 = Math.Sqrt(n2); x += 2; }
                    if (Math.Round(n2, 13) == 0) { b1 = Math.Sqrt(m1); b2 = Math.Sqrt(n1); x += 4; }
                    switch (x)
                    {
                        case 3: b1 = Math.Sqrt(n2); break;
                        case 5: b1 = Math.Sqrt(n1); break;
                        case 6: b1 = Math.Sqrt(m1); break;
                        default: break;
                    }
                    // A negative resolvent root adds no real roots here. Only a zero E adds x = 0.
                    if (Math.Round(m1, 13) < 0 || Math.Round(n1, 13) < 0 || Math.Round(n2, 13) < 0)
                    {
                        if (E == 0) roots.Add(0);
                    }
                    else
                    {
                        double s2;
                        // For flag totals of 5 and above, the third term is 0 instead of being
                        // derived from q.
                        if (x < 5) s2 = q / (-8 * b1 * b2);
                        else s2 = 0;
                        double c = B / 4;
                        roots.AddRange(new double[] { b1 + b2 + s2 - c, b1 - b2 - s2 - c, -b1 + b2 - s2 - c, -b1 - b2 + s2 - c });
                    }
                }
                else
                {
                    // Each square root of n + i·m2 has real part j = m2/(2a) and imaginary part a
                    // = sqrt((l - n)/2), with l the modulus. s is the real third term from the
                    // product rule, and the two real combinations are added.
                    double l1 = Math.Sqrt(n1 * n1 + m2 * m2), a1 = Math.Sqrt((l1 - n1) / 2), j1 = m2 / (2 * a1), l2 = Math.Sqrt(n2 * n2 + m2 * m2), a2 = Math.Sqrt((l2 - n2) / 2), j2 = m2 / (2 * a2), s = q / (-8 * (j1 * j2 + a1 * a2)), c = B / 4;
                    roots.AddRange(new double[] { j1 + j2 + s - c, -j1 - j2 + s - c });
                }
            }
            // Removes NaN and Infinity, such as square roots of negatives or divisions by zero;
            // i-- revisits the index shifted by the removal.
            for (int i = 0; i < roots.Count; i++) // make sure there's no NaN or Infinity roots
                if (double.IsInfinity(roots[i]) || double.IsNaN(roots[i])) roots.RemoveAt(i--);
            // Ascending order; equal roots may appear more than once.
            roots.Sort();
            return roots;
        }
    }
}
