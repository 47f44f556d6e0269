// Stands in for Sample_NAudio.SampleAggregator (outside sample code): the peaks of the samples added since they were last read.
using System;

namespace Sample_NAudio
{
    public class SampleAggregator
    {
        private float leftMax = float.MinValue, rightMax = float.MinValue, leftReported, rightReported;
        private bool leftNew, rightNew;

        // bufferSize is the block the caller reads between reports; the peaks do not depend on it.
        public SampleAggregator(int bufferSize) { }

        /// <summary>Maximum left sample since the last read; read again with no new samples, the same value.</summary>
        public float LeftMaxVolume
        {
            get
            {
                if (leftNew) { leftReported = leftMax; leftMax = float.MinValue; leftNew = false; }
                return leftReported;
            }
        }

        public float RightMaxVolume
        {
            get
            {
                if (rightNew) { rightReported = rightMax; rightMax = float.MinValue; rightNew = false; }
                return rightReported;
            }
        }

        public void Add(float left, float right)
        {
            leftMax = Math.Max(leftMax, left);
            rightMax = Math.Max(rightMax, right);
            leftNew = rightNew = true;
        }
    }
}
