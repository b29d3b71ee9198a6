/*
 * Data holders for level editor export: a struct bundling a game object with its prefab, ID and
 * plane; an axis-aligned bounding box stored relative to a pivot that writes itself to XML; and a
 * 2D polygon whose points are kept relative to a pivot.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

public struct GameObjectAndInfosForLEData {
    public GameObject gobj;
    public PrefabInfo prefab;
    public ulong id;
	public int      planeID;

    /// <summary>
    /// Without further data the prefab is null, the ID is 0 and the plane is -1.
    /// </summary>
    public GameObjectAndInfosForLEData(GameObject gobjIn) {
        gobj = gobjIn;
        prefab = null;
        id = 0;
		planeID = -1;
    }

    public GameObjectAndInfosForLEData(GameObject gobjIn, PrefabInfo prefabIn, ulong idIn, int planeIDIn)  {
        gobj = gobjIn;
        prefab = prefabIn;
        id = idIn;
		planeID = planeIDIn;
    }
}

public class GameObjectBoxCollision
{
    public Vector3 Pivot;
    public Vector3 BoxMin, BoxMax;

    public GameObjectBoxCollision()
    {
    }

    /// <summary>
    /// Scans the vertices for per-axis minimum and maximum, then subtracts the pivot. Pivot (1,0,0)
    /// with vertices (0,0,0) and (2,1,3) gives BoxMin (-1,0,0) and BoxMax (1,1,3). With no vertices
    /// the starting values remain, leaving BoxMin above BoxMax on every axis.
    /// </summary>
    public GameObjectBoxCollision(Vector3 pos,Vector3[] vertices)
    {
        Pivot = pos;
        float minx = 1e12f, miny = 1e12f, minz = 1e12f;
        float maxx = -1e12f, maxy = -1e12f, maxz = -1e12f;

        foreach (Vector3 v in vertices)
        {
            if (v.x > maxx) maxx = v.x;
            if (v.y > maxy) maxy = v.y;
            if (v.z > maxz) maxz = v.z;

            if (v.x < minx) minx = v.x;
            if (v.y < miny) miny = v.y;
            if (v.z < minz) minz = v.z;
        }

        BoxMin = new Vector3(minx - Pivot.x, miny - Pivot.y, minz - Pivot.z);
        BoxMax = new Vector3(maxx - Pivot.x, maxy - Pivot.y, maxz - Pivot.z);
    }

    public XmlElement CreateXmlNode(XmlDocument doc, ulong id)
    {
        XmlElement nodeBox = CreateXmlNode(doc);

        XmlAttribute idAttr = doc.CreateAttribute("id");

        // The ID is added as an attribute of the BoundingBox element and formatted with the
        // invariant culture.
        idAttr.Value = id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

        nodeBox.Attributes.Append(idAttr);

        return nodeBox;
    }

    public void AddVectorXmlNode(string name, Vector3 v, XmlDocument doc, XmlElement nodeBox)
    {
            XmlElement nodePivot = doc.CreateElement(name);

            XmlAttribute xAttr = doc.CreateAttribute("x");
            // Invariant formatting keeps a dot as the decimal separator whatever the machine
            // locale.
            xAttr.Value = v.x.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            nodePivot.Attributes.Append(xAttr);
            
            XmlAttribute yAttr = doc.CreateAttribute("y");
            yAttr.Value = v.y.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            nodePivot.Attributes.Append(yAttr);

            XmlAttribute zAttr = doc.CreateAttribute("z");
            zAttr.Value = v.z.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            nodePivot.Attributes.Append(zAttr);

            nodeBox.AppendChild(nodePivot);
    }

    /// <summary>
    /// Produces a BoundingBox element with pivot, min and max children in that order, each with x,
    /// y and z attributes; the element is returned unattached.
    /// </summary>
    public XmlElement CreateXmlNode(XmlDocument doc)
    {
        XmlElement nodeBox = doc.CreateElement("BoundingBox");   

        AddVectorXmlNode("pivot", Pivot, doc, nodeBox);
        AddVectorXmlNode("min", BoxMin, doc, nodeBox);
        AddVectorXmlNode("max", BoxMax, doc, nodeBox);

        return nodeBox;
    }

};

public class GameObjectPolygon2D
{
    public List<Vector2> PointsRelativeToPivot;
    public Vector2 Pivot;

    public GameObjectPolygon2D()
    {
        PointsRelativeToPivot = new List<Vector2>();
    }

    public GameObjectPolygon2D(List<Vector2> vectors, Vector2 pivot)
    {
        // AddRange copies the points, so the caller's list is not modified. Each point is then
        // rewritten by index, because Vector2 is a value type; (3,4) with pivot (1,1) is stored as
        // (2,3).
        PointsRelativeToPivot = new List<Vector2>();
        PointsRelativeToPivot.AddRange(vectors);
        Pivot = pivot;
        for (int i = 0; i < PointsRelativeToPivot.Count; ++i)
            PointsRelativeToPivot[i] = PointsRelativeToPivot[i] - Pivot;
    }
};
