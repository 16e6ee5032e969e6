/*
 * Builds a transform matrix by sampling scale, rotation and position keyframe channels at one time
 * and multiplying them. The channel lasts as long as the longest sub-channel, and each sub-channel
 * can be replaced through its property.
 */
using System;
using Microsoft.DirectX;

namespace Eldenex.Drawing.Animation
{
    public class TransformChannel 
        : AnimationChannel<Matrix>
    {
        private Vector3Channel _positionChannel = new Vector3Channel();
        public Vector3Channel PositionChannel
        {
            get { return _positionChannel; }
            set { _positionChannel = value; }
        }

        private Vector3Channel _scaleChannel = new Vector3Channel();
        public Vector3Channel ScaleChannel
        {
            get { return _scaleChannel; }
            set { _scaleChannel = value; }
        }

        private QuaternionChannel _rotationChannel = new QuaternionChannel();
        public QuaternionChannel RotationChannel
        {
            get { return _rotationChannel; }
            set { _rotationChannel = value; }
        }

        public override float TotalTime
        {
            // For example, position 2, scale 5 and rotation 3 gives 5.
            get { return Math.Max(Math.Max(PositionChannel.TotalTime, ScaleChannel.TotalTime), RotationChannel.TotalTime); }
        }

        public override Matrix ComputeValue(float t)
        {
            // Channels with no keys are skipped, so an empty channel leaves its part at identity.
            Matrix ret = Matrix.Identity;
            if(ScaleChannel.Keys.Count > 0)
            {
                Vector3 scale = ScaleChannel.ComputeValue(t);
                // Managed DirectX multiplies row vectors from the left, so this order scales, then
                // rotates, then translates; the reverse order would also scale the translation.
                ret *= Matrix.Scaling(scale);
            }
            if(RotationChannel.Keys.Count > 0)
            {
                Quaternion rotation = RotationChannel.ComputeValue(t);
                ret *= Matrix.RotationQuaternion(rotation);
            }
            if(PositionChannel.Keys.Count > 0)
            {
                Vector3 translation = PositionChannel.ComputeValue(t);
                ret *= Matrix.Translation(translation);
            }
            return ret;
        }
    }
}
