using System;

namespace OrientationFilter.Kalman
{

    /// <summary>
    /// Builds orientation from gravity and magnetic field as three factored rotations: pitch R1,
    /// roll R2, yaw R3.
    /// </summary>
    public class FactoredQuaternion
    {
        /// <summary>
        /// FQA algorith | Factored Quaternion Algorigthm
        /// </summary>
        public static Quaternion FQA(double ax, double ay, double az, double mx, double my, double mz)
        {
            const double threshold = 0.1; //threshold config parameter, recommended default 0.1 > |q1| > 10E-7, lower values may introduce quaternion rotation error
            // Set to pi/9, the extra rotation is 20 degrees about Y, applied only near the pitch
            // singularity.
            const double phi = Math.PI / 9; //add phi rotation (optional), recommended default 0 for no additional rotation
            double normalise;

            /* Additional phi rotation quaternion if desired, not normally used but can be included for convenience in applications
             * that need more than the 180 degree rotation range from the decomposed quaternion
            */
            Quaternion rot = new Quaternion(Math.Cos(phi / 2), 0, Math.Sin(phi / 2), 0); //Y rotation by phi

            // A zero vector makes normalise infinite and the result NaN; inputs must be nonzero.
            normalise = Math.Sqrt(ax * ax + ay * ay + az * az);							//Normalise acc data
            normalise = 1 / normalise;
            ax *= normalise;
            ay *= normalise;
            az *= normalise;

            Quaternion acc = new Quaternion(0, ax, ay, az);

            normalise = Math.Sqrt(mx * mx + my * my + mz * mz);							//Normalise mag data
            normalise = 1 / normalise;
            mx *= normalise;
            my *= normalise;
            mz *= normalise;

            Quaternion mag = new Quaternion(0, mx, my, mz); 

            // accelerometer rotation component R1 ========================================
            double cosAngle = acc.X; 
            // Pitch sine from the normalised x component; x slightly above 1 through rounding
            // would give NaN.
            double sinAngle = Math.Sqrt(1 - cosAngle * cosAngle);
            double cosHalfAngle = CosHalfAngle(sinAngle);                        //Half angle identities using cos angle and sin angle components
            double sinHalfAngle = SinHalfAngle(sinAngle, cosAngle);
            // Near ±90 degrees pitch, sinAngle approaches zero and the roll division below becomes
            // ill-conditioned.
            bool anglePoleException = Math.Abs(sinAngle) < threshold;
            Quaternion R1 = new Quaternion(cosHalfAngle, 0, sinHalfAngle, 0);              //Define rotation quaternion

            // calculate roll angle between y axis reference and roll applied to the accelerometer x sensor measurement component
            // estimate remaining axis rotations R2 =========================================

            cosAngle = -acc.Y / sinAngle;
            // Dividing by pitch sine rescales the y and z components to unit length for the roll
            // angle.
            sinAngle = -acc.Z / sinAngle;
            cosHalfAngle = CosHalfAngle(sinAngle);
            sinHalfAngle = SinHalfAngle(sinAngle, cosAngle);
            Quaternion R2 = new Quaternion(cosHalfAngle, sinHalfAngle, 0, 0);               //Define rotation quaternion

            // apply rotations R1, R2 to magnetometer measuremet component to move vector to global refernece frame ======

            mag = R2.QuatProd(mag).QuatProd(R2.Conj());										//The ".Conj" is short for conjugate
            mag = R1.QuatProd(mag).QuatProd(R1.Conj());                                     //The ".Conj" is short for conjugate

            // estimate 3rd axis rotation R3 using the corrected magnetometer measurement vector that is currently in the aligned to X axis global frame =====

            Quaternion magX = mag;

            cosAngle = magX.X;
            sinAngle = magX.Y;
            // Only the horizontal component matters for heading; a field parallel to gravity gives
            // division by zero.
            normalise = 1/Math.Sqrt(cosAngle * cosAngle + sinAngle * sinAngle);
            cosAngle *= normalise;
            sinAngle *= normalise;
            // Sign flipped so R3 rotates back by the measured heading instead of toward it.
            sinAngle = -sinAngle;
            cosHalfAngle = CosHalfAngle(cosAngle);                   //Define half angle based trigonometric identities
            sinHalfAngle = SinHalfAngle(cosAngle, sinAngle);
            Quaternion R3 = new Quaternion(cosHalfAngle, 0, 0, sinHalfAngle);                  //Build rotation quaternion

            // apply rotation R3, to the already partially rotated quaternion which if normalised will be an estimate of the sensor frame orientation ==============

            Quaternion Orientation = R3.QuatProd(R1.QuatProd(R2));							// R1 then R2, then R3

            // Only inside the pole band is the extra rotation removed, so output is discontinuous
            // at the threshold.
            if (anglePoleException)															//If |Acc.X>1-threshold|, 90 degree singularity match above threshold config of 0.1
            Orientation = Orientation.QuatProd(rot.Conj());									//Apply additonal phi rotation if desired.															
            
            // output quaternion ======================================================================
            return Orientation;
        }

        /// <summary>
        /// Cosine of half angle identity
        /// </summary>
        /// <param name="cosAngle"></param>
        public static double CosHalfAngle(double cosAngle)
        {
            // Clamps values just below -1 from rounding so the square root stays real; farther
            // below still gives NaN.
            if (cosAngle > (-1 - 0.0001) & cosAngle < -1)					//Fix non-real numbers (but greater than -1)
                cosAngle = -1;
            return Math.Sqrt((1.0 + cosAngle) / 2.0);							//Cos Half angle identity
        }

        /// <summary>
        /// Sin of half angle identity
        /// </summary>
        /// <param name="cosAngle"></param>
        /// <param name="sinAngle"></param>
        public static double SinHalfAngle(double cosAngle, double sinAngle)
        {
            //Fix non-real numbers (but less than 1)
            if (cosAngle > 1 & cosAngle < 1 + 0.0001)						 
                cosAngle = 1;
            // Half-angle sine takes the sign of the full-angle sine, preserving direction for
            // angles beyond 180 degrees.
            if (sinAngle >= 0.0f)
                return Math.Sqrt((1.0 - cosAngle) / 2.0f);							//Sin Half angle identity
            else
                return -1 * Math.Sqrt((1.0f - cosAngle) / 2.0f);
        }
    }
}
