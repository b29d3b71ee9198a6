/*
 * Moves the marked public fields of game components between live objects and XML. GetAttributes
 * reads those fields through reflection and wraps each value in an IComponentAttribute from
 * AttributeFactory. The Attributes, AllAttributes, GlobalAttributes and
 * SerializePrefabValueAttributes properties differ only in which marker kinds they keep. The save
 * methods turn those dictionaries into Component elements through ComponentXmlNode, while LoadXml
 * and ReadGameObjectComponents parse such elements back and push the values into fields through
 * SetMQAttribute. Every save and load method here catches its exceptions and only reports them
 * through GameFlow.LogError, so callers see a failure only as a missing file or a null return.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

/// <summary>
/// Base for components whose public fields take part in the XML round trip: a field is included by
/// marking it with MQAttribute or a marker derived from it, and a subclass may override
/// UpdateAttributes to react after a bulk assignment.
/// </summary>
public abstract class DataComponentAccessor: MonoBehaviour {

	public static string ServerPrefabsInfoDirectory	= "ServerPrefabsInformation";
	
    //Public Methods
	public static XmlElement ComponentXmlNode(XmlDocument doc, string componentName, Dictionary< string, IComponentAttribute > componentAttributes)
    {
        // Builds one Component element whose name attribute is the component type string and whose
        // children are the nodes each attribute writes, in dictionary enumeration order. The
        // element is returned unattached, so the caller must append it; an empty dictionary yields
        // a bare Component element.
        XmlElement xmlCompNode = doc.CreateElement("Component");

        xmlCompNode.SetAttribute("name", componentName);

        foreach(KeyValuePair< string, IComponentAttribute > kv in componentAttributes) {
            xmlCompNode.AppendChild(kv.Value.ToXmlNode(doc, xmlCompNode));
        }

		return xmlCompNode;
    }
	
	/// <summary>
	/// Writes a DataComponent root with one GameObject element per object, in list order, each
	/// carrying the object name and one Component element per DataComponentAccessor. Only the
	/// Attributes subset is saved, so global-per-prefab fields and constants stay out of this file.
	/// An exception while building the tree stops the save before anything is written and is only
	/// logged.
	/// </summary>
	public static void SaveXml(string fname, List<GameObject> objects)
	{
		try {
			XmlDocument doc = new XmlDocument();
			
			//(1) the xml declaration is recommended, but not mandatory
			XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0",null,null);
			doc.AppendChild(xmldecl);
			
			XmlElement dataComponentnode = doc.CreateElement("DataComponent");   
			doc.AppendChild(dataComponentnode);

			foreach(GameObject obj in objects) {
				XmlElement gameObjectNode = doc.CreateElement("GameObject");   				
				gameObjectNode.SetAttribute("name", obj.name);

				// GetComponents with the abstract base type returns every derived component on the
				// object, which is why each result can be cast back to DataComponentAccessor.
				var components = obj.GetComponents(typeof(DataComponentAccessor));
				
				foreach (var comp in components) {
					DataComponentAccessor dataComp = (DataComponentAccessor) comp;
					
					gameObjectNode.AppendChild(ComponentXmlNode(doc, dataComp.GetType().ToString(), dataComp.Attributes));
				}
				
				dataComponentnode.AppendChild(gameObjectNode);
			}
			
			doc.Save(fname);
		}
		catch(Exception e){
			GameFlow.LogError("Error: " + e.Message);
		}
		finally{}				
	}

	/// <summary>
	/// True as soon as any DataComponentAccessor on the object has at least one marked field of any
	/// kind with a non-null value; no such components, or only null-valued fields, give false.
	/// </summary>
	public static bool IsServerInfoPrefab(GameObject obj)
	{
		Component[] c = obj.GetComponents(typeof(DataComponentAccessor));
		foreach (Component comp in c) {
			DataComponentAccessor dataComp = (DataComponentAccessor) comp;
			if (dataComp.AllAttributes.Count != 0)
				return (true);
		}
		return false;
	}
	
	public static void SaveXmlConstants(string folder, List<GameObject> objects)
	{
        // The returned b64 paths are discarded, and a failure for one object is logged inside the
        // overload without stopping the rest.
        foreach (GameObject obj in objects) {
            SaveXmlConstants(folder, obj);
        }
	}
	
    //returns path of b64 file
    public static string SaveXmlConstants(string folder, GameObject gobj)
    {
        // Unlike SaveXml this uses AllAttributes, so constants and global fields are included, and
        // it writes one file per object under a Prefab root. For an object named Crate in folder
        // Out the steps leave Out/Crate.xml and Out/Crate.b64, while the intermediate Out/Crate.gz
        // is deleted. The b64 path is returned, or null after a logged failure. Objects sharing a
        // name overwrite each other's files.
        try
        {
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(folder);

            XmlDocument doc = new XmlDocument();

            //(1) the xml declaration is recommended, but not mandatory
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(xmldecl);

            XmlElement prefabNode = doc.CreateElement("Prefab");
            doc.AppendChild(prefabNode);
            {
                var components = gobj.GetComponents(typeof(DataComponentAccessor));

                foreach (var comp in components) {
                    DataComponentAccessor dataComp = (DataComponentAccessor)comp;

                    prefabNode.AppendChild(ComponentXmlNode(doc, dataComp.GetType().ToString(), dataComp.AllAttributes));
                }
            }
            string filePath = folder + "/" + gobj.name;
            doc.Save(filePath + ".xml");

                GameHelpers.GZipFile(filePath + ".xml", filePath + ".gz");
                string b64String = filePath + ".b64";
                GameHelpers.EncodeWithCharArray(filePath + ".gz", b64String);
                File.Delete(filePath + ".gz");
            return b64String;
        }
        catch (Exception e)
        {
            GameFlow.LogError("Error: " + e.Message);
        }

        return null;
    }
    
    /// <summary>
    /// Linear, case-sensitive exact match that keeps the input order, so index 0 is the first
    /// matching object in the caller's list.
    /// </summary>
    private static List<GameObject> GetAllObjectWithName(string name, List<GameObject> objects) {
        List<GameObject> ret = new List<GameObject>();
        foreach(GameObject obj in objects) {
            if (obj.name==name) ret.Add(obj);
        }
        
        return ret;
    }

	/// <summary>
	/// Reads a file in the SaveXml layout and applies each GameObject element to the first object
	/// in the list with the same name. Elements with no matching object are ignored, and later
	/// objects sharing that name receive nothing.
	/// </summary>
	public static void LoadXml(String fname, List<GameObject> objects) {					
		try {
				
			XmlDocument doc = new XmlDocument();
			// With no resolver the document does not fetch external DTDs or entities while
			// loading.
			doc.XmlResolver = null;
			
			doc.Load(fname);
			
			// Steps over the first child, expecting it to be the XML declaration that SaveXml
			// writes; for a file without one this lands after the root, usually on null, and the
			// resulting exception ends the load through the catch below.
			XmlNode dataComponentNode = doc.FirstChild.NextSibling;
			
            XmlNodeList dbxComps = dataComponentNode.ChildNodes;
            
            for (int i = 0 ; i < dbxComps.Count; i++) {
				// A child that is not an element has null Attributes, and one without a name
				// attribute yields a null item; either throws while reading the name and, through
				// the outer catch, abandons every remaining element.
				XmlAttributeCollection attrSet = dbxComps[i].Attributes;
				
				// Check for name and value, because even if, for example, <text></text> does not contain any
				// attributes it will still return a valid XmlAttributeCollection
				string objName	= attrSet.GetNamedItem("name").Value;
				
				if (objName==string.Empty)
					continue;
				
			List<GameObject> objs = GetAllObjectWithName(objName, objects);
            int count = objs.Count;
			
            if (count > 0)
            {
                    // The element is turned back into text and parsed again in its own document by
                    // ReadGameObjectComponents.
                    ReadGameObjectComponents(objs[0], dbxComps[i].OuterXml);
				}
			}
		} 
		catch(Exception e){
			GameFlow.LogError("Error: " + e.Message);
		}

	}

	/// <summary>
	/// Applies the Component children of one GameObject element to matching components on obj. Its
	/// own catch means the first unresolvable type, missing component or malformed attribute stops
	/// the rest of this object only, and LoadXml then carries on with the next element.
	/// UpdateAttributes is not invoked on the components here.
	/// </summary>
	private static void ReadGameObjectComponents(GameObject obj, string gameObjectOuterXMLString)
	{
		GameFlow.Log ("ReadGameObjectComponents" + obj.name);
        try
        {
            XmlAttributeCollection attrSet;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(gameObjectOuterXMLString);

            XmlNodeList components = doc.FirstChild.ChildNodes;

            for (int i = 0; i < components.Count; i++)
            {
                attrSet = components[i].Attributes;
                string curCompType = attrSet.GetNamedItem("name").Value;


                // The stored name comes from Type.ToString, a full name without assembly, and
                // Type.GetType resolves such names only in the calling assembly and mscorlib.
                Type compType = Type.GetType(curCompType);
                if (compType == null)
                {
                    throw new Exception("ReadGameObjectComponents: ComponentType" + curCompType + " not supported in xml serialization. ");
                }

                DataComponentAccessor pd = (DataComponentAccessor)obj.GetComponent(compType);

                if (pd == null)
                {
                    throw new Exception("ReadGameObjectComponents(): GameObject does not have component " + curCompType);
                }

                XmlNodeList inAttributes = components[i].ChildNodes;
                for (int j = 0; j < inAttributes.Count; ++j)
                {
                    XmlNode dbxAttr = inAttributes[j];

                    attrSet = dbxAttr.Attributes;
                    string curAttrName = attrSet.GetNamedItem("name").Value;

                    string curAttrType = attrSet.GetNamedItem("type").Value;
                    Type attrType = Type.GetType(curAttrType);

                    // A fresh attribute of the recorded type parses its value from the node, and
                    // only its Data is written into the field; DataComponentAccessor is assigned
                    // after FromXmlNode has already run.
                    IComponentAttribute att = AttributeFactory.CreateAttribute(curAttrName, attrType);
                    att.FromXmlNode(dbxAttr);
                    att.DataComponentAccessor = pd;
                    pd.SetMQAttribute(curAttrName, att.Data);
                }
            }

        }
        catch (Exception e)
        {
            GameFlow.LogError("Error DataComponentAccessor.ReadGameObjectComponents: " + e.Message);
        }

	}

	/// <summary>
	/// Copies the Attributes subset by field name; names the target lacks, or values of the wrong
	/// type, are dropped silently inside SetMQAttribute, and UpdateAttributes is not called on the
	/// target.
	/// </summary>
	public static void CopyAttributes(DataComponentAccessor to, DataComponentAccessor from) {
        foreach (KeyValuePair<string, IComponentAttribute> ica in from.Attributes)
        {
            to.SetMQAttribute(ica.Key, ica.Value.Data);
        }
	}
    public static void CopyAttributes(ObjectInfo to, GameObject from)
    {
        to.SetAttributesFromObject(from);
        
	}

    /// <summary>
    /// Returns the attributes as a dictionary of attribute names to attibutes
    /// </summary>
    private Dictionary< string, IComponentAttribute > GetAttributes(bool includeMQAttrs, bool includeMQAttrGlobs, bool includeMQAttrSerializePrefabValue, bool includeMQConstants)
    {
        // Reads each public field through reflection and checks it for MQAttribute or derived
        // markers. The four flags select marker kinds by exact type, so a marker of any other
        // derived type matches no branch and is always kept. Fields whose value is null are
        // skipped with a warning, once per marker. Entries are keyed by field name, so a field
        // with several kept markers ends with the entry built from the last one. Flags (true,
        // false, true, false) keep plain and serialize-prefab-value fields and drop global and
        // constant ones.
        Dictionary< string, IComponentAttribute > attributes = new Dictionary< string, IComponentAttribute >();

        Type thisType = this.GetType();

        foreach (MemberInfo field in thisType.GetFields())
        {
            var fieldVal = thisType.InvokeMember(field.Name, BindingFlags.GetField, null, this, new object[] {});

            object[] attrs = field.GetCustomAttributes(typeof(MQAttribute), true);
            foreach(System.Attribute attr in attrs)
            {
                if (fieldVal == null) {
                    GameFlow.LogWarning(this.gameObject.name + " " + thisType.ToString() + " InvokeMember " + field.Name + " field == null");
                    continue;
                }

                bool editable = true;

                if (attr.GetType() == typeof(MQAttributeGlobalPerPrefab)) {
                    editable = false;   //Global attributes are not editable by user.
                    if (!includeMQAttrGlobs) continue;
                }
                else if (attr.GetType() == typeof(MQAttribute)) {
                    if (!includeMQAttrs) continue;
                } else if (attr.GetType() == typeof(MQAttributeSerializePrefabValue)) {
                    if (!includeMQAttrSerializePrefabValue) continue;
                }
                else if (attr.GetType() == typeof(MQConstant)) {
                    if (!includeMQConstants) continue;
                }
                
                IComponentAttribute att = AttributeFactory.CreateAttribute(field.Name, fieldVal);
                att.SetEditable(editable);

                // AttributeType records the exact marker type, the same property
                // GatherPrefabDownloadedByComponentsWalker compares against
                // MQAttributePrefabDownload.
                att.AttributeType = attr.GetType();

                att.DataComponentAccessor = this;

                attributes[field.Name] = att;
            }
        }
        return attributes;
    }

    public Dictionary< string, IComponentAttribute > Attributes
    {
        get
        {
            // Each read rebuilds the dictionary through reflection, so callers get a new snapshot
            // rather than a live view of the fields.
            return GetAttributes(true, false, true, false);
        }
        set
        {

            GameFlow.LogWarning("Attributes set");

            // Writes each entry's Data into its field first and calls UpdateAttributes only once,
            // after all of them are set.
            Dictionary<string, IComponentAttribute> attributes = value;
            foreach(KeyValuePair< string, IComponentAttribute> attr in attributes) {
                SetMQAttribute(attr.Key, attr.Value.Data);
            }

            UpdateAttributes();
        }

    }
    
    public Dictionary< string, IComponentAttribute > AllAttributes
    {
        get
        {
            // Every marker kind; this is the set SaveXmlConstants writes and IsServerInfoPrefab
            // counts.
            return GetAttributes(true, true, true, true);
        }
    }

    public Dictionary< string, IComponentAttribute > GlobalAttributes {
        get{
            // Global-per-prefab fields plus any derived marker kind GetAttributes does not name,
            // since such markers pass every flag.
            return GetAttributes(false, true, false, false);
        }
    }

    public Dictionary< string, IComponentAttribute > SerializePrefabValueAttributes
    {
        get
        {
            return GetAttributes(false, false, true, false);
        }
    }
    
    /// <summary>
    /// Sets an MQ attribute (public field marked with <see cref="MQAttribute"/>) on this component.
    /// </summary>
    /// <param name="attrname">Name of the field.</param>
    /// <param name="attr">Value of the attribute.</param>
    public void SetMQAttribute(string attrname, object attr)
    {
        // A null name or value returns without touching the field, so this method never writes
        // null.
        if (attrname == null)
        {
            return;
        }

        if (attr == null)
        {
            return;
        }

        // Any reflection failure, such as an unknown field name or a value of the wrong type, is
        // discarded and leaves the field unchanged.
        try
        {
            Type type = this.GetType();
			object[] attrData = new object[1];
			attrData[0] = attr;

            // A RangeFloat is clamped with Clip and its Value is stored in place of the RangeFloat
            // itself; the test is on the exact type.
            if (attr.GetType() == typeof(RangeFloat))
            {
                RangeFloat rf = (RangeFloat)attr;
                rf.Clip();
				attrData[0] = rf.Value;
            }
				type.InvokeMember(attrname, BindingFlags.SetField, null, this, attrData);
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Retrieves an MQ attribute (public field marked with <see cref="MQAttribute"/>) from this component.
    /// </summary>
    /// <param name="attrname">Name of the field.</param>
    /// <param name="attr">Descriptor with default value for the specified field. This is only used to get the type of the field.</param>
    /// <returns>Value of the field.</returns>
    public object GetMQAttribute(string attrname, object attr)
    {
        // An unknown field name throws from InvokeMember, since nothing in this method catches it.
        Type type = this.GetType();
        
        var val = type.InvokeMember(attrname, BindingFlags.GetField, null, this, new object[] { });
        
        return val;
    }

    /// <summary>
    /// Allows the derived component to update itself after the properties (see <see cref="MQAttribute"/>) have been set.
    /// </summary>
    public virtual void UpdateAttributes()
    {
    }

    public static string GetComponentUINameKey(System.Type comptype)
    {
        // A type whose ToString is Game.Door gives MQCOMP_Game.Door; namespaces stay in the key.
        return "MQCOMP_" + comptype.ToString();
    }

    /// <summary>
    /// Maps each public field carrying an MQAttribute-derived marker to MQATTR_ plus its name, so
    /// speed becomes MQATTR_speed. Global-per-prefab markers are skipped, but a field that also has
    /// another marker is still listed. Unlike GetAttributes, no instance is read, so constants and
    /// fields holding null are included.
    /// </summary>
    public static Dictionary< string, string > GetAttributesUINameKeysDict(System.Type thisType) {
        
        Dictionary< string, string > uiNameKeyByName = new Dictionary< string, string >();

        foreach (MemberInfo field in thisType.GetFields())
        {
            object[] attrs = field.GetCustomAttributes(typeof(MQAttribute), true);

            foreach(System.Attribute attr in attrs)
            {
                if (attr.GetType() == typeof(MQAttributeGlobalPerPrefab)) continue;

                uiNameKeyByName[field.Name] = "MQATTR_" + field.Name;
            }
        }

        return uiNameKeyByName;
    }

    /// <summary>
    /// Writes a BundleXml document holding level editor info plus the global attributes of each
    /// component. Nothing is written for an empty file name, or for an object with neither a
    /// PrefabLevelEditorInfo nor any DataComponentAccessor. When only the components exist, the
    /// info block is still written with UseInLevelEditor False and Name unset.
    /// </summary>
    public static void WriteBundleXmlFileIfNeeded(string fname, GameObject gobj)
    {
        if (fname != string.Empty)
        {
            string prefabName = string.Empty;   //used as an alias for block in world

            bool useInLevelEditor = false;

            PrefabLevelEditorInfo prefabInfo = gobj.GetComponent<PrefabLevelEditorInfo>();

            if (prefabInfo != null)
            {
                prefabName = prefabInfo.Name;
                useInLevelEditor = prefabInfo.UseInLevelEditor;
            }

            DataComponentAccessor[] globalComps = gobj.GetComponents<DataComponentAccessor>();

            //do not write anything for that prefab
            if (prefabInfo == null && globalComps.Length == 0) return;

            try
            {
                XmlDocument doc = new XmlDocument();

                //(1) the xml declaration is recommended, but not mandatory
                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                doc.AppendChild(xmldecl);

                XmlElement bundleXmlNode = doc.CreateElement("BundleXml");

                // The element name is the full type name of PrefabLevelEditorInfo, so renaming or
                // moving that class changes the file format.
                XmlElement componentInfoNode = doc.CreateElement(typeof(PrefabLevelEditorInfo).ToString());   //component name
                bundleXmlNode.AppendChild(componentInfoNode);

                //write visibility in editors flag
                {
                    XmlElement visibilityInEditorNode = doc.CreateElement("item");
                    visibilityInEditorNode.SetAttribute("name", "UseInLevelEditor");
                    // Boolean.ToString yields True or False with a capital first letter.
                    visibilityInEditorNode.InnerText = useInLevelEditor.ToString();
                    componentInfoNode.AppendChild(visibilityInEditorNode);
                }

                //write Name
                {
                    // usage: needed as an alias for the blocks in edited worlds.
                    XmlElement visibilityInEditorNode = doc.CreateElement("item");
                    visibilityInEditorNode.SetAttribute("name", "Name");
                    if (prefabName.Length == 0)
                    {
                        visibilityInEditorNode.InnerText = "unset";
                    }
                    else
                    {
                        visibilityInEditorNode.InnerText = prefabName;
                    }
                    componentInfoNode.AppendChild(visibilityInEditorNode);
                }

                foreach (DataComponentAccessor dca in globalComps)
                {
                    Dictionary<string, IComponentAttribute> globalAttrs = dca.GlobalAttributes;
                    // Components without global fields add no element to the file.
                    if (globalAttrs.Count > 0)
                    {
                        bundleXmlNode.AppendChild(ComponentXmlNode(doc, dca.GetType().ToString(), globalAttrs));
                    }
                }

				doc.AppendChild(bundleXmlNode);

				doc.Save(fname);
            }
            catch (Exception e)
            {
                GameFlow.LogError("Error Writing PrefabLevelEditorInfo xml: " + e.Message);
            }
        }
    }
}
