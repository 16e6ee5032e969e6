/*
 * A scene state that, on start, overwrites its entity's LocalToParent with a fixed matrix,
 * replacing the earlier transform rather than combining with it.
 */
using Microsoft.DirectX;

using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;

namespace Eldenex.Drawing.SceneManagement.States
{
    public class TransformAction : State
    {
        public Matrix Transformation { get; set; }

        public TransformAction(Matrix transformation)
        {
            Transformation = transformation;
        }

        protected override void OnStart(Entity actor)
        {
            actor.LocalToParent = Transformation;
            base.OnStart(actor);
        }
    }
}
