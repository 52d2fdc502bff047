/*
 * Names the three coordinate planes, each by the two axes it contains.
 */
namespace VALLELOR.Foundation.Access.Constraints {

    public enum PlaneIndicator {
        XY,

        XZ,

        YZ,
    }
}
