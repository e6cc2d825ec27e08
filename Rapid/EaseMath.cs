/*
 * Easing curves that map a time value, mostly expected in 0..1, onto a value between start and
 * end. Most methods first turn end into the change (end - start), apply a curve to value and add
 * start back, so value 0 gives start and value 1 gives end. The InOut variants double value and
 * branch at the halfway point, running the In curve on the first half and a mirrored Out curve on
 * the second. Animate picks a method from an EaseType and falls back to Linear. Punch returns an
 * offset around zero rather than a point between start and end.
 */
using System;

namespace Rapid {
/// <summary>
/// EaseMath - easing equations as a set of static methods
/// </summary>
public static class EaseMath {
	#region Interface

    public static float Linear(float value, float start, float end) {
        return Mathr.Lerp(value, start, end);
    }

    public static float Spring(float value, float start, float end) {
        // Only this method and Linear clamp value; at 0 the formula gives 0 and at 1 the sine term
        // is multiplied by zero, so the ends land exactly on start and end.
        value = Mathr.Clamp01(value);
        value = (Mathr.Sin(value * Mathr.PI * (0.2f + 2.5f * value * value * value)) * Mathr.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
        return start + (end - start) * value;
    }

    public static float QuadIn( float value, float start, float end ) {
        // From here on end holds the change. Example: start 10, end 20, value 0.5 gives 10 * 0.25
        // + 10 = 12.5.
        end -= start;
        return end * value * value + start;
    }

    public static float QuadOut( float value, float start, float end ) {
        end -= start;
        // Same inputs as the QuadIn example: -10 * 0.5 * (0.5 - 2) + 10 = 17.5.
        return -end * value * (value - 2) + start;
    }
	
    public static float QuadInOut( float value, float start, float end ) {
        // Dividing by 0.5 stretches value from 0..1 to 0..2, so value < 1 means the first half of
        // the curve.
        value /= (.5f);
        end -= start;
        if( value < 1 ) return end * 0.5f * value * value + start;
        // Shifts the second half back to 0..1. Example: value 0.75 becomes 1.5 and then 0.5,
        // giving -c * 0.5 * (0.5 * -1.5 - 1) = 0.875 of the change.
        value--;
        return -end * 0.5f * ((value) * (value - 2) - 1) + start;
    }
    			
    public static float CubicIn( float value, float start, float end ) {
        end -= start;
        return end * value * value * value + start;
    }
	
    public static float CubicOut( float value, float start, float end ) {
        // Shifting value to -1..0 makes (value^3 + 1) rise from 0 to 1 while slowing down near the
        // end.
        value--;
        end -= start;
        return end * (value * value * value + 1) + start;
    }
	
    public static float CubicInOut( float value, float start, float end ) {
        value /= (0.5f);
        end -= start;
        if( value < 1 ) return end * 0.5f * value * value * value + start;
        // Subtracting 2 maps the second half onto -1..0, so value^3 + 2 runs from 1 up to 2, and
        // the factor 0.5 scales that to the upper half of the change.
        value -= 2;
        return end * 0.5f * (value * value * value + 2) + start;
    }
    
	public static float QuartIn( float value, float start, float end ) {
        end -= start;
        return end * value * value * value * value + start;
    }
    
	public static float QuartOut( float value, float start, float end ) {
        value--;
        end -= start;
        // An even power stays positive, so the sign is flipped and 1 subtracted to get a curve
        // that rises from 0 to 1.
        return -end * (value * value * value * value - 1) + start;
    }
	
	public static float QuartInOut( float value, float start, float end ) {
        value /= (.5f);
        end -= start;
        if( value < 1 ) return end * 0.5f * value * value * value * value + start;
        value -= 2;
        return -end * 0.5f * (value * value * value * value - 2) + start;
    }
    
	public static float QuintIn( float value, float start, float end ) {
        end -= start;
        return end * value * value * value * value * value + start;
    }
    			
    public static float QuintOut( float value, float start, float end ) {
        value--;
        end -= start;
        return end * (value * value * value * value * value + 1) + start;
    }
    
	public static float QuintInOut( float value, float start, float end ) {
        value /= (.5f);
        end -= start;
        if( value < 1 ) return end * 0.5f * value * value * value * value * value + start;
        value -= 2;
        return end * 0.5f * (value * value * value * value * value + 2) + start;
    }
    
	public static float SineIn( float value, float start, float end ) {
        end -= start;
        // The division by 1 has no effect. At value 0 the cosine is 1 and the result is start; at
        // value 1 the cosine is 0 and the result is end.
        return -end * Mathr.Cos(value/(1) * (Mathr.PI/2)) + end + start;
    }
	
    public static float SineOut( float value, float start, float end ) {
        end -= start;
        return end * Mathr.Sin(value/(1) * (Mathr.PI/2)) + start;
    }
			
    public static float SineInOut( float value, float start, float end ) {
        end -= start;
        // Half a cosine period over 0..1: at 0.5 the cosine is 0, giving exactly half the change.
        return -end * 0.5f * (Mathr.Cos(Mathr.PI*value/(1)) - 1) + start;
    }
	
    public static float ExpoIn( float value, float start, float end ) {
        end -= start;
        // At value 0 this gives 2^-10 of the change, not exactly start; at value 1 it gives the
        // full change.
        return end * Mathr.Pow( 2, 10 * (value/(1) - 1) ) + start;
    }
	
    public static float ExpoOut( float value, float start, float end ) {
        end -= start;
        // Mirror of ExpoIn: at value 1 the result is 1 - 2^-10 of the change, just short of end.
        return end * ( -Mathr.Pow( 2, -10 * value/(1) ) + 1 ) + start;
    }
	
    public static float ExpoInOut( float value, float start, float end ) {
        value /= (.5f);
        end -= start;
        if( value < 1 ) return end * 0.5f * Mathr.Pow( 2, 10 * (value - 1) ) + start;
        value--;
        return end * 0.5f * ( -Mathr.Pow( 2, -10 * value) + 2 ) + start;
    }
	
    public static float CircIn( float value, float start, float end ) {
		// Originally value <= 1.  T is current time, d is duration. Because d = 1, can assume T <= d.
        if ( Mathr.Approximately(value, 1) ) return end; // return the ending point when the time hits the duration.
		// Values above 1 would make the root argument negative, so callers keep value within 0..1.
		end -= start;
        return -end * (Mathr.Sqrt(1 - value*value) - 1) + start;
    }
	
    public static float CircOut( float value, float start, float end ) {
		// Shifting to -1..0 traces the upper-left quarter circle, so the result rises quickly
		// first and then flattens out at end.
		value--;
        end -= start;
        return end * Mathr.Sqrt(1 - value*value) + start;
	}
			
    public static float CircInOut( float value, float start, float end ) {
        value /= (.5f);
        end -= start;
        if( value < 1 ) return -end * 0.5f * (Mathr.Sqrt(1 - value*value) - 1) + start;
        // Maps the second half onto -1..0 so the root again runs over a quarter circle, added
        // above the midpoint.
        value -= 2;
        return end * 0.5f * (Mathr.Sqrt(1 - value*value) + 1) + start;
    }
        
    public static float Bounce( float value, float start, float end ) {
        value /= (1);
        end -= start;
		// Four parabolas split at 1/2.75, 2/2.75 and 2.5/2.75. 7.5625 is 2.75 squared, so at value
		// 1/2.75 the first piece reaches exactly the full change.
		if (value < (1/2.75f)) {
			return end * (7.5625f * value * value) + start;
		} else if (value < (2/2.75f)) {
			// Each later piece is centred on its segment and lifted by an offset so that it meets
			// its neighbours. Example: at value 1/2.75, value becomes -0.5/2.75, giving 7.5625 *
			// (0.5/2.75)^2 + 0.75 = 0.25 + 0.75 = 1.
			value -= (1.5f/2.75f);
			return end * (7.5625f * value * value + .75f) + start;
		} else if (value < (2.5/2.75)) {
			value -= (2.25f/2.75f);
			return end * (7.5625f * value * value + .9375f) + start;
		} else {
			value -= (2.625f/2.75f);
			return end * (7.5625f * value * value + .984375f) + start;
		}
    }
	
    public static float BackIn( float value, float start, float end ) {
        end -= start;
        value /= 1;
        float s = 1.70158f;
        // The factor (s + 1) * value - s is negative until value = s / (s + 1), about 0.63, so the
        // result dips below start before rising to end.
        return end * (value) * value * ((s + 1) * value - s) + start;
    }
    
    public static float BackOut( float value, float start, float end ) {
        float s = 1.70158f;
        end -= start;
        // Shifting value to -1..0 mirrors BackIn, so the result passes end and then settles back
        // on it at value 1.
        value = value - 1;
        return end * ((value) * value * ((s + 1) * value + s) + 1) + start;
    }
    
    public static float BackInOut( float value, float start, float end ) {
        float s = 1.70158f;
        end -= start;
        value /= 0.5f;
        // s is scaled by 1.525 in both branches so that the two halves use the same curve shape.
        if( (value) < 1 ) { s *= (1.525f); return end * 0.5f * (value * value * (((s) + 1) * value - s)) + start; }
        value -= 2;
        s *= (1.525f);
        return end * 0.5f * ((value) * value * (((s) + 1) * value + s) + 2) + start;
    }

    public static float Punch(float value, float amplitude) {
        // The curve is forced to exactly 0 at both ends.
        if (Mathr.IsZero(value)) {
            return 0;
        }
        else if (Mathr.Approximately(value, 1)) {
            return 0;
        }
        float period = 0.3f;
        // Asin(0) is 0, so s is 0 and the sine starts at phase zero.
        float s = period / (2 * Mathr.PI) * Mathr.Asin(0);
        // A sine with period 0.3 whose size halves for each 0.1 of value, scaled by amplitude.
        return amplitude * Mathr.Pow(2,-10 * value) * Mathr.Sin((value * 1 - s) * (2 * Mathr.PI) / period);
    }
    
    public static float Elastic( float value, float start, float end ) {
		// From here on end holds the change, so the exact check below returns start + end, which
		// is the original end.
		end -= start;
		
		float d = 1;
		float p = d * .3f;
		float s = 0;
		float a = 0;
		
		if (value == 0) return start;  
		if ((value /= d) == 1) return start + end;
		
		// a is 0 at this point, so this branch runs: the wave size becomes the change and the
		// phase shift s becomes a quarter of the period.
		if (a == 0f || a < Math.Abs(end)) {
			a = end;
			s = p * 0.25f;
		} else {
			s = p / (2*Mathr.PI) * Mathr.Asin(end/a);
		}
		
		// The wave shrinks by 2^-10 per unit of value and is added on top of the final value, so
		// the result swings around end and then settles there.
		return (a * Mathr.Pow(2,-10 * value) * Mathr.Sin((value*d-s)*(2*Mathr.PI)/p ) + end + start);
    }


    static public float Animate(this EaseType easeType, float value, float start, float end) {
        switch ( easeType ) {
            case EaseType.QuadIn: return QuadIn( value, start, end);
            case EaseType.QuadOut: return QuadOut( value, start, end);
            case EaseType.QuadInOut: return QuadInOut( value, start, end);

            case EaseType.CubicIn: return CubicIn( value, start, end);
            case EaseType.CubicOut: return CubicOut( value, start, end);
            case EaseType.CubicInOut: return CubicInOut( value, start, end);

            case EaseType.QuartIn: return QuartIn( value, start, end);
            case EaseType.QuartOut: return QuartOut( value, start, end);
            case EaseType.QuartInOut: return QuartInOut( value, start, end);

            case EaseType.QuintIn: return QuintIn( value, start, end);
            case EaseType.QuintOut: return QuintOut( value, start, end);
            case EaseType.QuintInOut: return QuintInOut( value, start, end);

            case EaseType.SineIn: return SineIn( value, start, end);
            case EaseType.SineOut: return SineOut( value, start, end);
            case EaseType.SineInOut: return SineInOut( value, start, end);

            case EaseType.ExpoIn: return ExpoIn( value, start, end);
            case EaseType.ExpoOut: return ExpoOut( value, start, end);
            case EaseType.ExpoInOut: return ExpoInOut( value, start, end);

            case EaseType.CircIn: return CircIn( value, start, end);
            case EaseType.CircOut: return CircOut( value, start, end);
            case EaseType.CircInOut: return CircInOut( value, start, end);

            case EaseType.Linear: return Linear( value, start, end);

            case EaseType.Spring: return Spring( value, start, end);

            case EaseType.Bounce: return Bounce( value, start, end);
            case EaseType.BackIn: return BackIn( value, start, end);
            case EaseType.BackOut: return BackOut( value, start, end);
            case EaseType.BackInOut: return BackInOut( value, start, end);

            case EaseType.Elastic: return Elastic( value, start, end);

            // Punch gets the distance end - start as its amplitude and returns an offset, not a
            // value between start and end.
            case EaseType.Punch: return Punch( value, end-start);
        }

        // Reached by any EaseType without a case above, including values outside the declared
        // members.
        return Linear(value, start, end);
    }

    /// <summary>
    /// The eased factor for time value, from 0 to 1.
    /// </summary>
    static public float Animate(this EaseType easeType, float value) {
        // Using the range 0..1 makes the result the eased fraction itself, ready to scale a value
        // elsewhere.
        return Animate( easeType, value, 0.0f, 1.0f );
    }

   
	#endregion
}
}
