// ProGamesKit levels: the ground of a level, a smooth curve through its nodes, with the items placed along it.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;

namespace ProGamesKit
{
	[Serializable]
	public class LandscapeItemPlaced
	{
		[XmlAttribute] public string typeName;

		// x: world x; y: height above the ground
		public Vector2 pos;
	}

	[Serializable]
	public class LandscapeNode
	{
		[XmlAttribute] public float x;
		[XmlAttribute] public float y;
		public List<LandscapeItemPlaced> items = new List<LandscapeItemPlaced>();
	}

	// The look of a level: Environments/<name>
	[Serializable]
	public class LandscapeEnvironment
	{
		public string dustParticle = "DustParticle";
	}

	[Serializable]
	public class SplineLandscape
	{
		public string environmentName;
		public List<LandscapeNode> nodes = new List<LandscapeNode>();
		public LevelEditorSettings creationSettings = new LevelEditorSettings();

		[XmlIgnore]
		public LandscapeEnvironment Environment { get; private set; }

		public void LoadEnvironment(string name)
		{
			TextAsset text = Resources.Load("Environments/" + name, typeof(TextAsset)) as TextAsset;
			Environment = text == null ? new LandscapeEnvironment() : Serializer.Deserialize<LandscapeEnvironment>(text.text);
		}

		// Ground chunks are this long along x, aligned to multiples of it
		const float ChunkSize = 10f;
		// Narrowest ground quad: a finer sampling step is widened to this
		const float QuadWidth = 1f;
		// How far the quads reach below the curve
		const float GroundDepth = 5f;
		// Wheels have friction = grip (about 2); contacts mix sqrt(a * b)
		const float GroundFriction = 1f;

		// One made chunk: its object in the scene and its static body
		class Segment
		{
			public GameObject gameObject;
			public FSBody body;
			public FSWorld world;
		}

		// The made chunks by index (x = index * ChunkSize); not level data
		[NonSerialized]
		Dictionary<int, Segment> segments;

		// The ground point at world x: a cubic Hermite curve through the nodes (sorted by x), flat outside them
		public Vector2 GetPosition(float x)
		{
			List<LandscapeNode> list = SortedNodes();
			if (list.Count == 0)
			{
				return new Vector2(x, 0f);
			}

			int last = list.Count - 1;
			if (x <= list[0].x)
			{
				return new Vector2(x, list[0].y);
			}
			if (x >= list[last].x)
			{
				return new Vector2(x, list[last].y);
			}

			// The interval [lo, hi] holding x
			int lo = 0;
			int hi = last;
			// Keeps list[lo].x <= x < list[hi].x until the two are adjacent.
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (list[mid].x <= x)
				{
					lo = mid;
				}
				else
				{
					hi = mid;
				}
			}

			float x0 = list[lo].x;
			float h = list[hi].x - x0;
			if (h <= 0f)
			{
				return new Vector2(x, list[hi].y);
			}

			float t = (x - x0) / h;
			float t2 = t * t;
			float t3 = t2 * t;
			// Hermite basis: t = 0 gives lo's y and t = 1 gives hi's y. At t = 0.5 the weights are
			// 0.5, 0.125, 0.5 and -0.125, so y = (y0 + y1) / 2 + h / 8 * (m0 - m1).
			float y = (2f * t3 - 3f * t2 + 1f) * list[lo].y
				+ (t3 - 2f * t2 + t) * h * Tangent(list, lo)
				+ (3f * t2 - 2f * t3) * list[hi].y
				+ (t3 - t2) * h * Tangent(list, hi);

			return new Vector2(x, y);
		}

		// Slope at a node: the chord between its neighbours (Catmull-Rom); flat at the ends
		static float Tangent(List<LandscapeNode> list, int i)
		{
			// End nodes get slope 0, matching the flat ground beyond them.
			if (i <= 0 || i >= list.Count - 1)
			{
				return 0f;
			}

			float dx = list[i + 1].x - list[i - 1].x;
			if (dx <= 0f)
			{
				return 0f;
			}
			return (list[i + 1].y - list[i - 1].y) / dx;
		}

		// The nodes in order of x (the list itself when it already is)
		List<LandscapeNode> SortedNodes()
		{
			if (nodes == null)
			{
				return new List<LandscapeNode>();
			}

			for (int i = 1; i < nodes.Count; i++)
			{
				if (nodes[i].x < nodes[i - 1].x)
				{
					List<LandscapeNode> sorted = new List<LandscapeNode>(nodes);
					sorted.Sort(delegate(LandscapeNode a, LandscapeNode b) { return a.x.CompareTo(b.x); });
					return sorted;
				}
			}
			// Returns the field itself when already in order. When it is not, a sorted copy is
			// made on every call.
			return nodes;
		}

		// Static ground bodies under the road between from and to, made once each, dropped when far behind
		public void GenerateSegments(float from, float to, float step, bool debug, GameObject parent, Material material)
		{
			if (segments == null)
			{
				segments = new Dictionary<int, Segment>();
			}

			FSWorld world = FSWorldComponent.PhysicsWorld;

			// Drop chunks more than one chunk behind, and any whose object or world is gone (a new scene)
			List<int> dropped = new List<int>();
			foreach (KeyValuePair<int, Segment> pair in segments)
			{
				float right = (pair.Key + 1) * ChunkSize;
				// Chunk k spans [10k, 10k + 10). With from = 35, chunks 0 and 1 (right edges 10
				// and 20) are dropped, and chunk 2 (right edge 30) is kept.
				if (right < from - ChunkSize || pair.Value.gameObject == null || pair.Value.world != world)
				{
					dropped.Add(pair.Key);
				}
			}
			// Removal is done after the loop because a Dictionary cannot change while it is
			// enumerated.
			foreach (int index in dropped)
			{
				Segment segment = segments[index];
				segment.world.RemoveBody(segment.body);
				if (segment.gameObject != null)
				{
					UnityEngine.Object.Destroy(segment.gameObject);
				}
				segments.Remove(index);
			}

			// Make the missing chunks overlapping [from, to]
			int first = (int)Math.Floor(from / ChunkSize);
			int lastChunk = (int)Math.Ceiling(to / ChunkSize) - 1;
			for (int index = first; index <= lastChunk; index++)
			{
				if (!segments.ContainsKey(index))
				{
					segments[index] = MakeSegment(index, Mathf.Max(step, QuadWidth), world, parent);
				}
			}
		}

		// One chunk: convex quads with their top on the curve and a flat bottom below it
		Segment MakeSegment(int index, float step, FSWorld world, GameObject parent)
		{
			float x0 = index * ChunkSize;
			// Rounds the quad count up so the width is at most step and tiles the chunk exactly:
			// step 3 gives 4 quads of 2.5.
			int quads = (int)Math.Ceiling(ChunkSize / step);
			float width = ChunkSize / quads;

			FSBody body = new FSBody(world);
			// Vertices are relative to the chunk start. The body sits at y 0, so the y values are
			// world heights.
			body.Position = new FVector2(x0, 0f);

			float left = GetPosition(x0).y;
			for (int i = 0; i < quads; i++)
			{
				float qx = i * width;
				float right = GetPosition(x0 + qx + width).y;
				// The bottom is set below the lower top corner so the quad stays convex on steep
				// slopes.
				float bottom = Mathf.Min(left, right) - GroundDepth;

				Vertices verts = new Vertices();
				// Counter-clockwise order: bottom-left, bottom-right, top-right, top-left.
				verts.Add(new FVector2(qx, bottom));
				verts.Add(new FVector2(qx + width, bottom));
				verts.Add(new FVector2(qx + width, right));
				verts.Add(new FVector2(qx, left));
				body.CreateFixture(new PolygonShape(verts, 1f));

				// The next quad starts at this quad's right height, so neighbours share an edge
				// with no gap.
				left = right;
			}

			body.BodyType = BodyType.Static;
			body.Friction = GroundFriction;
			body.Restitution = 0f;
			body.CollisionCategories = Category.Cat1;
			body.CollidesWith = Category.All;

			GameObject go = new GameObject("Segment " + x0);
			go.transform.position = new Vector3(x0, 0f, 0f);
			if (parent != null)
			{
				go.transform.parent = parent.transform;
			}

			Segment segment = new Segment();
			segment.gameObject = go;
			segment.body = body;
			segment.world = world;
			return segment;
		}

		// Draws nothing here
		public void DebugRenderLandscape(int fromNode, int toNode, float step) { }
	}
}
