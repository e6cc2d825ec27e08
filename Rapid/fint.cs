/*
 * Signed fixed-point number kept in a 32-bit int, with raw 4096 meaning 1.0. Values enter by
 * shifting whole numbers left or by scaling and rounding doubles, and leave by shifting right or
 * scaling by 1/4096. Addition and subtraction work on raw directly; division widens to long before
 * shifting so that the dividend keeps its bits. The square root is worked out by flong and
 * narrowed back. The static constants depend on one another and are built in declaration order, so
 * PI must stay above TwoPI and the other values derived from it.
 */
using System;

namespace Rapid {

public struct fint: IEquatable<fint>, IComparable<fint> {
    //note: the 12 bits to the right are the post decimal bits and the rest is for big ints
    public const int SHIFT_AMOUNT = 12; //12
    /// <summary>
    /// Masks the fraction bits, 4095.
    /// </summary>
    public const int MOD = (1 << SHIFT_AMOUNT) - 1;
    public const int ShiftInt = 1 << SHIFT_AMOUNT;
    public const float ShiftFloat = ShiftInt;
    public const float ShiftFloatK = 1f / ShiftFloat;
    public const double ShiftDouble = ShiftInt;
    /// <summary>
    /// Turns a thousandth into raw units: 500 * 4.096 = 2048, which is 0.5.
    /// </summary>
    public const double ShiftDoubleThou = ShiftDouble / 1000.0;
    public const double ShiftDoubleK = 1.0 / ShiftDouble;

    //raw
    public int raw;
    public fint(int raw) { this.raw = raw; }
    /// <summary>
    /// The cast keeps only the low 32 bits of the long.
    /// </summary>
    public fint(long raw) { this.raw = (int)raw; }

    public fint(int preDecimal, int postDecimal) {
        //post decimals are always 1000 max, allow conversion to number equal to 1000 with 12 bit
        var postK = (int)(postDecimal * ShiftDoubleThou);

        // The fraction is ORed into the cleared low bits, so for a negative preDecimal it adds
        // toward zero: (-1, 500) gives raw -4096 | 2048 = -2048, that is -0.5. A postDecimal of
        // 1000 gives 4096, which the mask reduces to 0.
        raw = (((preDecimal << SHIFT_AMOUNT) | (postK & MOD)));
    }
		
    public static readonly fint Zero = fint.FromWholeNumber(0);
    public static readonly fint One = fint.FromWholeNumber(1);
    public static readonly fint OneMinus = fint.FromWholeNumber(-1);
    public static readonly fint Two = fint.FromWholeNumber(2);
    public static readonly fint Half = new fint(0, 500);
    /// <summary>
    /// The division truncates: (4096 &lt;&lt; 12) / 12288 = 1365, slightly below one third.
    /// </summary>
    public static readonly fint Third = One / fint.FromWholeNumber(3);
    public static readonly fint Quarter = new fint(0, 250);
    public static readonly fint Eighth = new fint(0, 125);

    public static readonly fint MaxValue = new fint(int.MaxValue);
    public static readonly fint MinValue = new fint(int.MinValue);

	//These are not accurate, but are consistient for determinisim regardless of machine
	public static readonly fint PI = fint.FromDouble(Math.PI);
	public static readonly fint Tau = fint.FromDouble(6.28318530718);
	public static readonly fint TwoPI = PI * 2;
	public static readonly fint PIOver180 = PI / (fint)180;
	public static readonly fint OneOverPi = One / PI;
	public static readonly fint PiOver2 = PI / fint.Two;
	public static readonly fint Sqrt2 = fint.Sqrt(fint.FromWholeNumber(2));
	public static readonly fint Sqrt3 = fint.Sqrt(fint.FromWholeNumber(3));

    public static readonly fint DotHalfQuarterMax = One - fint.Eighth;
    public static readonly fint DotHalfQuarterMin = OneMinus + fint.Eighth;

	//The sine table is for q12
	readonly static int[] SIN_TABLE = new int[]{0,71,142,214,285,357,428,499,570,641,711,781,851,921,990,
	1060,1128,1197,1265,1333,1400,1468,1534,1600,1665,1730,1795,1859,1922,1985,
	2048,2109,2170,2230,2290,2349,2407,2464,2521,2577,2632,2686,2740,2793,2845,
	2896,2946,2995,3043,3091,3137,3183,3227,3271,3313,3355,3395,3434,3473,3510,
	3547,3582,3616,3649,3681,3712,3741,3770,3797,3823,3849,3872,3895,3917,3937,
	3956,3974,3991,4006,4020,4033,4045,4056,4065,4073,4080,4086,4090,4093,4095,4096};

    static readonly fint SinMod = new fint(25736);

	static readonly fint _acos1 = FromDouble(-0.0187293);
	static readonly fint _acos2 = FromDouble(0.074261);
	static readonly fint _acos3 = FromDouble(0.2121144);
	static readonly fint _acos4 = FromDouble(1.5707288);


    public int IntValue {
        get {
            // The arithmetic shift floors, so raw -2048 (-0.5) gives -1.
            return raw >> SHIFT_AMOUNT;
        }
    }

    public double DoubleValue {
        get {
            return raw * ShiftDoubleK;
        }
    }

    public static int IntToRaw(int number) {
        return number << SHIFT_AMOUNT;
    }

    public static fint Sqrt(fint f) {
        //from flong Sqrt
        return new fint(flong.Sqrt(new flong(f.raw)).raw);
    }

    public static fint FromWholeNumber(int number) {
        fint ret; 
        ret.raw = number << SHIFT_AMOUNT;
        return ret;
    }

    public static fint FromDouble(double value) {
        value *= ShiftDouble;
        fint ret; 
        // Rounding rather than truncating puts 0.5 on raw 2048 exactly.
        ret.raw = Mathr.RoundInt(value);
        return ret;
    }

    //cast with truncation
    public static explicit operator int (fint src) {
        // Floors like IntValue, so negative fractions move down to the next whole number.
        return src.raw >> SHIFT_AMOUNT;
    }

    public static explicit operator fint (int src) {
        fint ret; 
        ret.raw = src << SHIFT_AMOUNT;
        return ret;
    }

    public int CompareTo(fint other) {
        return this.raw > other.raw ? +1 : this.raw < other.raw ? -1  : 0;
    }

    public bool Equals(fint other) {
        return other.raw == this.raw;
    }

    public override bool Equals(object obj) {
        return obj is fint && ((fint)obj).raw == this.raw; 
    }

    public override int GetHashCode() {
        return raw.GetHashCode();
    }

    public override string ToString() {
        // Example output for Half: "(0.5 RAW: 2048)".
        return "(" + this.DoubleValue + " RAW: " + raw + ")";
    }

    //binary ops

	public static fint operator *(fint one, int multi) { 
		// An integer factor scales raw directly with no shift: PI * 2 doubles the raw value.
		return new fint(one.raw * multi);
	}
	
	public static fint operator /(fint one, fint other) {
        fint ret;
	    // A zero divisor throws DivideByZeroException.
	    ret.raw = (int)(((long)one.raw << fint.SHIFT_AMOUNT) / other.raw); 
		return ret;
	}
	
	public static fint operator +(fint a, fint b) { 
		return new fint(a.raw + b.raw); //additive works fine.
	}
	
	public static fint operator -(fint a, fint b) { 
		return new fint(a.raw - b.raw); 
	}

	public static fint operator <<(fint one, int amount) { 
		return new fint(one.raw << amount);
	}
		
	public static fint operator ^(fint one, fint two) { 
		return new fint(one.raw ^ two.IntValue);
	}
}
}
