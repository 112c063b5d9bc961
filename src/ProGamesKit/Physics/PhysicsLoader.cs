// ProGamesKit physics: polygon outlines of sprites (in pixels), read from one XML resource.
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ProGamesKit.Physics
{
	public static class PhysicsLoader
	{
		const string resourceName = "Physics/Outlines";
		static List<PhysicsBodyDef> bodies;

		public class PhysicsBodyDef
		{
			[XmlAttribute] public string name;
			public List<PhysicsFixtureDef> fixtures = new List<PhysicsFixtureDef>();
		}

		public class PhysicsFixtureDef
		{
			public List<PhysicsPolygonDef> polygons = new List<PhysicsPolygonDef>();
		}

		public class PhysicsPolygonDef
		{
			public List<Vector2> points = new List<Vector2>();
		}

		// Null for a name the outlines do not hold
		public static PhysicsBodyDef GetPhysicsBodyDef(string name)
		{
			if (bodies == null)
			{
				TextAsset text = Resources.Load(resourceName, typeof(TextAsset)) as TextAsset;
				bodies = text == null ? new List<PhysicsBodyDef>() : Serializer.Deserialize<List<PhysicsBodyDef>>(text.text);
			}
			return bodies.Find(b => b.name == name);
		}
	}
}
