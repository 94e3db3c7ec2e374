/*
 * Creates activity bars, resource bars and constraints; every method is virtual, so a subclass can
 * return its own instances.
 */
namespace Privozo.Network
{
    public class ArcFactory
    {
        public virtual ActivityBar CreateActivityBar(bool asMilestone = false)
        {
            return new ActivityBar(asMilestone);
        }

        public virtual ResourceBar CreateResourceBar(ActivityBar activityBar)
        {
            return new ResourceBar(activityBar);
        }

        public virtual Constraint CreateConstraint(int hfirst = 0)
        {
            Constraint constraint = new Constraint();
            // Every slot of S_HFIRST gets the same value, so the default fills them all with zero.
            for (int i = 0; i < constraint.S_HFIRST.Length; i++)
            {
                constraint.S_HFIRST[i] = hfirst;
            }
            return constraint;
        }
    }
}
