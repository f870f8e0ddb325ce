/*
 * Declares delegate signatures for constraint callbacks. The void ones act on a section or node,
 * some taking a ContainerTask. The bool ones report state for a section, a list item index or a
 * field.
 */
using SeldeTro.UndoRedo;

namespace SeldeTro
{
    public delegate void ListItemImageConstraint(IAcpFeatureSection self, IAcpField field);
    public delegate void LaunchSection(IAcpFeatureSection section);
    public delegate void ValueSetterConstraint(IAcpFeatureSection self, ContainerTask task);
    public delegate void FeatureNodeConstraint(IAcpFeatureNode self, ContainerTask task);

    public delegate bool StateConstraint(IAcpFeatureSection self);
    public delegate bool ListItemStateConstraint(IAcpFeatureSection self, int index);
    public delegate bool InternalConstraint(IAcpField self);
}
