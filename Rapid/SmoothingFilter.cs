using System;

namespace Rapid
{
    /// <summary>
    /// Smooths a stream of samples (frame times): the mean of the last samples without the
    /// highest and lowest ones, moved towards the newest sample by LastStepBlend, plus a share
    /// (DriftBlend) of the running difference between the raw and the smoothed sums, so the
    /// smoothed samples add up to the raw ones over time.
    /// </summary>
    public sealed class SmoothingFilter
    {
        private float[] _samples;
        private float[] _sorted;
        private int _count = 0;
        private int _next = 0;
        private int _discard;
        private float _drift = 0.0f;

        public float LastStepBlend = 0.0f;
        public float DriftBlend = 0.0f;

        /// <param name="samples">How many recent samples are kept.</param>
        /// <param name="discard">How many of the highest and of the lowest are left out of the mean.</param>
        public SmoothingFilter( int samples, int discard ) {
            this._samples = new float[samples];
            this._sorted = new float[samples];
            this._discard = discard;
        }

        public float Smoothed { get; private set; }

        public void Push( float value ) {
            this._samples[this._next] = value;
            this._next = ( this._next + 1 ) % this._samples.Length;
            if ( this._count < this._samples.Length ) {
                ++this._count;
            }
            Array.Copy( this._samples, this._sorted, this._count );
            Array.Sort( this._sorted, 0, this._count );
            // Outliers are left out only once enough samples remain.
            int trim = this._count > 2 * this._discard ? this._discard : 0;
            float sum = 0.0f;
            for ( int i = trim; i < this._count - trim; ++i ) {
                sum += this._sorted[i];
            }
            float mean = sum / ( this._count - 2 * trim );
            float smoothed = mean + ( value - mean ) * this.LastStepBlend + this._drift * this.DriftBlend;
            smoothed = Mathr.Max( smoothed, 0.0f );
            this._drift += value - smoothed;
            this.Smoothed = smoothed;
        }
    }
}
