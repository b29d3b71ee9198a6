/*
 * Holds a 2D polygon with a pivot point and a cached axis-aligned bounding rectangle, and converts
 * it to and from XML. Constructors build it from a point list, a Rect or integer bounds: a point
 * list gets its bounding box computed, while rectangle inputs become a four-corner polygon.
 * CreateXmlNode writes the vertices and the pivot with invariant-culture numbers. ReadXml parses
 * that form back and replaces the polygon and its rectangle only when at least three vertices were
 * read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Collider2D
{
    public Rect SurroundingRectangle; //cached rectangle that surrounds the polygon points
    private List<Vector2> _polygon;
    private Vector2 _pivot;

    public Collider2D()
    {
        SurroundingRectangle = new Rect();
        _polygon = new List<Vector2>();
    }

    /// <summary>
    /// Only this constructor sets the pivot; the others leave it at (0,0). The list is stored as
    /// given, and its bounds are computed once here.
    /// </summary>
    public Collider2D(List<Vector2> polygon, Vector2 pivot)
    {
        _polygon = polygon;
        _pivot = pivot;
        SurroundingRectangle = GetSurroundingRect(polygon);
    }

    public Collider2D(Rect rect)
    {
        SurroundingRectangle = rect;
        _polygon = GetRectPolygon(rect);
    }

    /// <summary>
    /// Width and height are the differences of the bounds, so (1, 2, 5, 6) gives a rectangle at (1,
    /// 2) of size 4 by 4.
    /// </summary>
    public Collider2D(int minX, int minY, int maxX, int maxY)
    {
        SurroundingRectangle = new Rect(minX, minY, maxX - minX, maxY - minY);
        _polygon = GetRectPolygon(SurroundingRectangle);
    }

    #region properties

    public Vector2 Pivot
    {
        get
        { return _pivot; }
    }

    #endregion properties

    /// <summary>
    /// Scans every vertex for the smallest and largest x and y, so (1,5), (4,2), (3,7) yields
    /// Rect(1, 2, 3, 5). An empty list gives a zero-size rectangle at the origin.
    /// </summary>
    private Rect GetSurroundingRect(List<Vector2> polygon)
    {
        if (polygon.Count > 0)
        {
            float minX = polygon[0].x;
            float maxX = polygon[0].x;
            float minY = polygon[0].y;
            float maxY = polygon[0].y;

            for (int i = 1; i < polygon.Count; i++)
            {
                if (polygon[i].x < minX)
                { minX = polygon[i].x; }
                if (polygon[i].x > maxX)
                { maxX = polygon[i].x; }
                if (polygon[i].y < minY)
                { minY = polygon[i].y; }
                if (polygon[i].y > maxY)
                { maxY = polygon[i].y; }
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        else
        { return new Rect(); }
    }

    /// <summary>
    /// Corners go min-min, max-min, max-max, min-max, so Rect(0, 0, 2, 3) gives (0,0), (2,0),
    /// (2,3), (0,3).
    /// </summary>
    private List<Vector2> GetRectPolygon(Rect rect)
    {
        List<Vector2> polygon = new List<Vector2>();
        polygon.Add(new Vector2(rect.xMin, rect.yMin));
        polygon.Add(new Vector2(rect.xMax, rect.yMin));
        polygon.Add(new Vector2(rect.xMax, rect.yMax));
        polygon.Add(new Vector2(rect.xMin, rect.yMax));

        return polygon;
    }

    /// <summary>
    /// Produces a polygon element with one vertex child per point in list order, followed by a
    /// pivot child. Invariant-culture formatting keeps '.' as the decimal point, so ReadXml can
    /// parse the numbers under any locale.
    /// </summary>
    public XmlElement CreateXmlNode(XmlDocument doc)
    {
        XmlElement xe = doc.CreateElement("polygon");
        foreach (Vector2 v in _polygon)
        {
            XmlElement xv = doc.CreateElement("vertex");
            XmlAttribute xatx = doc.CreateAttribute("x");
            xatx.Value = v.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
            xv.Attributes.Append(xatx);
            XmlAttribute xaty = doc.CreateAttribute("y");
            xaty.Value = v.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
            xv.Attributes.Append(xaty);
            xe.AppendChild(xv);
        }

        XmlElement xp = doc.CreateElement("pivot");
        XmlAttribute xpatx = doc.CreateAttribute("x");
        xpatx.Value = Pivot.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
        xp.Attributes.Append(xpatx);
        XmlAttribute xpaty = doc.CreateAttribute("y");
        xpaty.Value = Pivot.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
        xp.Attributes.Append(xpaty);
        xe.AppendChild(xp);

        return xe;
    }

    public XmlElement CreateXmlNode(XmlDocument doc, ulong id)
    {
        XmlElement e = CreateXmlNode(doc);
        XmlAttribute xatid = doc.CreateAttribute("id");
        xatid.Value = id.ToString(CultureInfo.InvariantCulture.NumberFormat);
        e.Attributes.Append(xatid);
        return e;
    }

    public bool ReadXml(string outerXml)
    {
        try
        {
            List<Vector2> polygon = new List<Vector2>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outerXml);
            // The polygon element must be the document's first node; otherwise nothing is read and
            // the method returns false.
            if (doc.FirstChild.Name == "polygon")
            {
                XmlNodeList nodes = doc.FirstChild.ChildNodes;
                foreach (XmlNode n in nodes)
                {
                    // Only vertex children are read; the pivot child and any others are passed
                    // over.
                    if (n.Name == "vertex")
                    {
                        // A missing x or y attribute or an unparsable number throws, and the catch
                        // turns that into a false result with the collider unchanged.
                        float x = Convert.ToSingle(n.Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture.NumberFormat);
                        float y = Convert.ToSingle(n.Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture.NumberFormat);
                        polygon.Add(new Vector2(x, y));
                    }
                }
            }
            // Fewer than three vertices leaves the current polygon and rectangle untouched and
            // returns false.
            if (polygon.Count > 2)
            {
                _polygon = polygon;
                SurroundingRectangle = GetSurroundingRect(polygon);
                return true;
            }
        }
        catch { return false; }
        return false;
    }
}
