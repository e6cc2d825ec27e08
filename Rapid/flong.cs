/*
 * Fixed-point number with the same 12-bit fraction layout as fint but kept in a 64-bit long,
 * giving a far wider range of whole numbers. Whole numbers are shifted in, doubles are scaled and
 * rounded, and arithmetic works on raw directly, with division shifting the dividend before
 * dividing. Sqrt picks how many Newton steps to run from the size of the input and also serves
 * fint's square root. The static constants rely on declaration order, so One and PI must stay
 * above the values derived from them.
 */
using System;



namespace Rapid {
public struct flong: IEquatable<flong>, IComparable<flong> {
    //note: the 12 bits to the right are the post decimal bits and the rest is for big ints
    public const int SHIFT_AMOUNT = 12;
    public const long SHIFT_AMOUNT_L = SHIFT_AMOUNT;
    public const long MOD = (1L << SHIFT_AMOUNT) - 1L;
    public const long ShiftOne = 1L << SHIFT_AMOUNT;
    public const float ShiftFloat = ShiftOne;
    public const float ShiftFloatK = 1f / ShiftOne;
    public const double ShiftOneDouble = ShiftOne;
    public const double ShiftDoubleThou = ShiftOneDouble / 1000.0;
    public const double ShiftDoubleK = 1.0 / ShiftOneDouble;

    //raw
    public long raw;

    public flong(int raw) { 
        this.raw = raw; 
    }

    public flong(long raw) { 
        this.raw = raw; 
    }

    public flong(long preDecimal, int postDecimal) {
        //post decimals are always 1000 max, allow conversion to number equal to 1000 with 12 bit
        var postK = (ulong)(postDecimal * ShiftDoubleThou);

        // As in fint, the fraction is ORed into the cleared low bits; (0, 250) gives 250 * 4.096 =
        // 1024, which is 0.25.
        raw = (((preDecimal << SHIFT_AMOUNT) | (long)(postK & MOD)));
    }
		
    public static readonly flong Zero = flong.FromWholeNumber(0);
    public static readonly flong One = flong.FromWholeNumber(1);
    public static readonly flong OneMinus = flong.FromWholeNumber(-1);
    public static readonly flong Two = flong.FromWholeNumber(2);
    public static readonly flong Half = new flong(0, 500);
    public static readonly flong Third = One / flong.FromWholeNumber(3);
    public static readonly flong Quarter = new flong(0, 250);
    public static readonly flong Eighth = new flong(0, 125);

    public static readonly flong MaxValue = new flong(int.MaxValue);
    public static readonly flong MinValue = new flong(int.MinValue);

	//These are not accurate, but are consistient for determinisim regardless of machine
	public static readonly flong PI = flong.FromDouble(Math.PI);
	public static readonly flong Tau = flong.FromDouble(6.28318530718);
	/// <summary>
	/// Uses the int multiply operator, which doubles raw.
	/// </summary>
	public static readonly flong TwoPI = PI * 2;
	public static readonly flong PIOver180 = PI / (flong)180L;
	public static readonly flong OneOverPi = One / PI;
	public static readonly flong PiOver2 = PI / flong.Two;
	public static readonly flong Sqrt2 = flong.Sqrt(flong.FromWholeNumber(2));
	public static readonly flong Sqrt3 = flong.Sqrt(flong.FromWholeNumber(3));

    public static readonly flong DotHalfQuarterMax = One - flong.Eighth;
    public static readonly flong DotHalfQuarterMin = OneMinus + flong.Eighth;

	//The sine table is for q12
	readonly static int[] SIN_TABLE = new int[]{0,71,142,214,285,357,428,499,570,641,711,781,851,921,990,
	1060,1128,1197,1265,1333,1400,1468,1534,1600,1665,1730,1795,1859,1922,1985,
	2048,2109,2170,2230,2290,2349,2407,2464,2521,2577,2632,2686,2740,2793,2845,
	2896,2946,2995,3043,3091,3137,3183,3227,3271,3313,3355,3395,3434,3473,3510,
	3547,3582,3616,3649,3681,3712,3741,3770,3797,3823,3849,3872,3895,3917,3937,
	3956,3974,3991,4006,4020,4033,4045,4056,4065,4073,4080,4086,4090,4093,4095,4096};

    static readonly flong SinMod = new flong(25736);

	static readonly flong _acos1 = FromDouble(-0.0187293);
	static readonly flong _acos2 = FromDouble(0.074261);
	static readonly flong _acos3 = FromDouble(0.2121144);
	static readonly flong _acos4 = FromDouble(1.5707288);


    public double DoubleValue {
        get {
            return this.raw * ShiftDoubleK;
        }
    }

    public static long IntToRaw(int number) {
        return (long)number << SHIFT_AMOUNT;
    }

    public static flong Sqrt(flong f) {
        int numberOfIterations = 8;
        // Larger inputs start further from their root, so they get more Newton steps: 16 above
        // 1000, 12 above 100 and 8 otherwise.
        if (f.raw > 1000 * ShiftOne) {
            numberOfIterations = 16;
        }
        else if (f.raw > 100 * ShiftOne) {
            numberOfIterations = 12;
        }
        return flong.Sqrt(f, numberOfIterations);
    }

    static flong Sqrt(flong f, int numberOfIterations) {
        if (f.raw < 0) { //Negative check
            throw new System.ArithmeticException("NaN");
        }
        // Without this check the estimate would halve toward raw 0 and the division f / k would
        // then divide by zero.
        if (f.raw == 0) {
            return (flong)0L;
        }
        // The first estimate is (f + 1) / 2. Example for 4 (raw 16384): k starts at 10240 (2.5),
        // the next step gives (10240 + 6553) >> 1 = 8396, and k then closes in on 8192 (2.0).
        var k = ((f + One) >> 1);
        for (int i = 0; i < numberOfIterations; ++i) { //Newton's method
            k = (k + f / k) >> 1;
        }
        // Very large inputs can overflow the shift inside the division, which shows up here as a
        // negative estimate.
        if (k.raw < 0) {
            throw new System.ArithmeticException("Number Overflow");
        }
        return k;
    }

    public static flong FromWholeNumber(int number) {
        flong ret; 
        ret.raw = (long)number << SHIFT_AMOUNT;
        return ret;
    }

    public static flong FromDouble(double value) {
        value *= ShiftOneDouble;
        flong ret; 
        // Rounds to the nearest raw unit, so PI gets the closest value that 1/4096 steps can give.
        ret.raw = Mathr.RoundLong(value);
        return ret;
    }

    //cast with truncation
    public static explicit operator flong(long src) {
        flong ret; 
        // Treats src as a whole number: (flong)180L gives raw 737280.
        ret.raw = src << SHIFT_AMOUNT;
        return ret;
    }

    public int CompareTo(flong other) {
        return this.raw > other.raw ? +1 : this.raw < other.raw ? -1  : 0;
    }

    public bool Equals(flong other) {
        return other.raw == this.raw;
    }

    public override bool Equals(object obj) {
        return obj is flong && ((flong)obj).raw == this.raw;
    }

    public override int GetHashCode() {
        return raw.GetHashCode();
    }

    public override string ToString() {
        return "(" + this.DoubleValue + " RAW: " + raw + ")";
    }

    //binary ops

	public static flong operator *(flong one, int multi) { 
		// * binds tighter than >>, so raw is multiplied by multi << 12 and shifted back: 4096 * 3
		// gives 4096 * 12288 >> 12 = 12288, that is 3.0.
		return new flong(one.raw * flong.IntToRaw(multi) >> flong.SHIFT_AMOUNT);
	}
	
	public static flong operator /(flong one, flong other) {
        flong ret;
	    // Example: 1.0 / 3 gives (4096 << 12) / 12288 = 1365; integer division truncates toward
	    // zero.
	    ret.raw = (one.raw << flong.SHIFT_AMOUNT) / other.raw; 
		return ret;
	}
	
	public static flong operator +(flong a, flong b) { 
		return new flong(a.raw + b.raw); //additive works fine.
	}
	
	public static flong operator -(flong a, flong b) { 
		return new flong(a.raw - b.raw); 
	}

	public static flong operator >>(flong one, int amount) { 
		// Shifts raw, so >> 1 halves the value; Sqrt uses this for its averaging step.
		return new flong(one.raw >> amount);
	}
}
}
