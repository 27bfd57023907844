/*
 * Each update runs the base controller logic first, then the assigned brain with the same time
 * step. Brain must be set before the first update.
 */
namespace Snakes
{
    class AIController : Controller
    {
        AIBrain brain;

        public AIController()
        {
        }

        public AIBrain Brain
        {
            get { return brain; }
            set { brain = value; }
        }

        override public void update(float time)
        {
            base.update(time);
            brain.update(time);
        }
    }
}
