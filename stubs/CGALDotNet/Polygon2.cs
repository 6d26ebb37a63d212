// Stand-in of the CGAL wrapper (not CGAL): a simple polygon and its Unity mesh, written from
// MainController's calls. The geometry (simple test, orientation, triangulation) is NetTopologySuite's.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CGALDotNetGeometry.Numerics;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace CGALDotNet.Polygons
{
    public class Polygon2<K>
    {
        internal Point2d[] points;

        public Polygon2(Point2d[] points)
        {
            this.points = (Point2d[])points.Clone();
        }

        // The closed ring (first point repeated at the end) that NetTopologySuite expects.
        internal Coordinate[] Ring() =>
            points.Concat(points.Take(1)).Select(p => new Coordinate(p.x, p.y)).ToArray();

        internal Polygon ToGeometry() => new GeometryFactory().CreatePolygon(Ring());

        public bool IsSimple => points.Length >= 3 && ToGeometry().IsValid;

        public bool IsCounterClockWise => points.Length >= 3 && Orientation.IsCCW(Ring());

        public void Reverse() => Array.Reverse(points);

        public void Translate(Point2d t)
        {
            for (int i = 0; i < points.Length; i++) points[i] = new Point2d(points[i].x + t.x, points[i].y + t.y);
        }
    }

    public static class Polygon2Extension
    {
        // One vertex (x, y, 0) per polygon point; the triangles are NetTopologySuite's for a simple
        // outline and a fan from the first point otherwise.
        public static GameObject ToUnityMesh<K>(this Polygon2<K> polygon, string name, Vector3 position, Material material)
        {
            Point2d[] p = polygon.points;
            var mesh = new Mesh();
            mesh.vertices = p.Select(v => new Vector3((float)v.x, (float)v.y, 0)).ToArray();
            mesh.triangles = Triangles(polygon);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var gameObject = new GameObject(name);
            gameObject.transform.position = position;
            gameObject.AddComponent<MeshFilter>().mesh = mesh;
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            return gameObject;
        }

        private static int[] Triangles<K>(Polygon2<K> polygon)
        {
            Point2d[] p = polygon.points;
            var triangles = new List<int>();
            if (polygon.IsSimple)
            {
                Geometry result = PolygonTriangulator.Triangulate(polygon.ToGeometry());
                for (int i = 0; i < result.NumGeometries; i++)
                {
                    Coordinate[] c = result.GetGeometryN(i).Coordinates;
                    for (int j = 0; j < 3; j++)
                        triangles.Add(Array.FindIndex(p, v => v.x == c[j].X && v.y == c[j].Y));
                }
                return triangles.ToArray();
            }
            for (int i = 1; i + 1 < p.Length; i++) triangles.AddRange(new[] { 0, i, i + 1 });
            return triangles.ToArray();
        }
    }
}

namespace CGALDotNet.Meshing
{
    // Declared by MainController but never used.
    public class ConformingTriangulation2<K> { }
}
