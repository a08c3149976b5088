// Stands in for NationalInstruments.ComplexDouble (NI Measurement Studio common library): a complex
// number with the members the project calls.
using System;

namespace NationalInstruments
{
    public struct ComplexDouble
    {
        internal readonly double Re;
        internal readonly double Im;

        public ComplexDouble(double real, double imaginary)
        {
            Re = real;
            Im = imaginary;
        }

        public double Magnitude
        {
            get { return Math.Sqrt(Re * Re + Im * Im); }
        }

        public ComplexDouble Multiply(ComplexDouble value)
        {
            return new ComplexDouble(Re * value.Re - Im * value.Im, Re * value.Im + Im * value.Re);
        }
    }
}
