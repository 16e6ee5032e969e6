namespace Eldenex.Drawing.SceneManagement
{    
    /// <summary>
    /// A Base animation on a scene entity.
    /// </summary>
    public abstract class EntityAnimation : Eldenex.Drawing.Animation.Animation<Entity>
    {
        /// <summary>
        /// Creates a new Entity based animation
        /// </summary>
        protected EntityAnimation() : base()
        {
        }
    }
}
