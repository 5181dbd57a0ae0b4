/*
 * Turns the press's unit and decimal settings into divisors for raw integer values: each factor is
 * 10 raised to the number of decimals, times a multiplier for the unit. PressRightCurve takes
 * these factors when it registers header fields and when it decodes points.
 */
using System;
using static PressDataModel.Fundamental;

namespace PressDataModel {
    public class ScaleInfo
    {
        public int DecimaliQuota { get; set; }
        public Fundamental.Unit UnitPosition { get; set; }
        public int DecimaliForza { get; set; }
        public Fundamental.Unit umForza { get; set; }
        public int DecimalsLowForce { get; set; }
        public Fundamental.Unit UnitLowForce { get; set; }
        public int DecimaliSuppl { get; set; }
        public Fundamental.Unit umSuppl { get; set; }

        /// <summary>
        /// Newton multiplies by 10 and kilonewton by 0.01, any other force unit by 1. With Newton
        /// and 2 decimals the factor is 10 × 100 = 1000.
        /// </summary>
        public double ScaleForce
        {
            get
            {
                double umScale = 1;
                if (umForza == Fundamental.Unit.Newton)
                {
                    umScale = 10;
                }
                if (umForza == Fundamental.Unit.chiloNewton)
                {
                    umScale = 0.01;
                }

                return umScale * Math.Pow(10, DecimaliForza);
            }
        }

        /// <summary>
        /// Same rule as ScaleForce, using the low-force unit and its decimals.
        /// </summary>
        public double ScaleLowForce
        {
            get
            {
                double umScale = 1;
                if (UnitLowForce == Fundamental.Unit.Newton)
                {
                    umScale = 10;
                }
                if (UnitLowForce == Fundamental.Unit.chiloNewton)
                {
                    umScale = 0.01;
                }

                return umScale * Math.Pow(10, DecimalsLowForce);
            }
        }

        /// <summary>
        /// Micrometers multiplies by 10, any other unit by 1; micrometers with 3 decimals gives
        /// 10000.
        /// </summary>
        public double ScalePosition
        {
            get
            {
                double umScale = 1;
                if (UnitPosition == Fundamental.Unit.micrometers)
                {
                    umScale = 10;
                }

                return umScale * Math.Pow(10, DecimaliQuota);
            }
        }

        public double ScaleAuxiliary
        {
            get
            {
                double umScale = 1;
                if (umSuppl == (Fundamental.Unit.micrometers))
                {
                    umScale = 10;
                }

                return umScale * Math.Pow(10, DecimaliSuppl);
            }
        }

        /// <summary>
        /// Fixed factor of 10, independent of every setting; ScaleTime returns the same value.
        /// </summary>
        public double ScaleSpeed
        {
            get
            {
                return 10;
            }
        }

        public double ScaleTime
        {
            get
            {
                return 10;
            }
        }
    }
}
