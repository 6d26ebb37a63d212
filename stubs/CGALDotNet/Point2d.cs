// Stand-in of the CGAL wrapper (not CGAL): the kernel marker and the 2D point that MainController uses,
// written from its calls.
using UnityEngine;
using CGALDotNetGeometry.Numerics;

namespace CGALDotNetGeometry.Numerics
{
    public struct Point2d
    {
        public double x, y;

        public Point2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Point2d operator -(Point2d p) => new Point2d(-p.x, -p.y);
    }
}

namespace CGALDotNet
{
    // Exact predicates, exact constructions kernel: only a type argument here.
    public class EEK { }

    public static class PointExtension
    {
        public static Point2d ToCGALPoint2d(this Vector2 v) => new Point2d(v.x, v.y);
    }
}
