/*
 * Checks the spline ground from its data up: GetPosition's curve through unordered nodes,
 * GenerateSegments building and dropping physics chunks under a parent object, the shipped level
 * headers against each level file, and LevelGenerator placing items on the loaded ground. The
 * Landscape helper turns flat x,y pairs into nodes. The segment test drops balls into the physics
 * world to show which chunks really collide. The level tests read the game's resources, so they
 * depend on the Levels, LevelHeaders and Environments assets.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using ProGamesKit;
using UnityEngine;
using Xunit;

public class LandscapeTests : EngineTest
{
	/// <summary>
	/// Takes the arguments as x,y pairs in the given order, so their count must be even; nodes are
	/// added unsorted.
	/// </summary>
	static SplineLandscape Landscape(params float[] xy)
	{
		SplineLandscape landscape = new SplineLandscape();
		for (int i = 0; i < xy.Length; i += 2)
		{
			LandscapeNode node = new LandscapeNode();
			node.x = xy[i];
			node.y = xy[i + 1];
			landscape.nodes.Add(node);
		}
		return landscape;
	}

	[Fact]
	public void GetPositionPassesThroughTheNodesAndIsSmoothBetween()
	{
		// Out of order on purpose: the curve goes by x
		SplineLandscape landscape = Landscape(0, 0, 20, -1, 10, 2, 30, 0);

		Assert.Equal(2f, landscape.GetPosition(10).y, 4);
		Assert.Equal(-1f, landscape.GetPosition(20).y, 4);
		Assert.Equal(0f, landscape.GetPosition(30).y, 4);
		Assert.Equal(12.5f, landscape.GetPosition(12.5f).x);

		// Flat outside the first and last nodes
		Assert.Equal(0f, landscape.GetPosition(-50).y, 4);
		Assert.Equal(0f, landscape.GetPosition(80).y, 4);

		// Steps of 0.05 in x with a y change under 0.05 keep the slope below 1 everywhere, and the
		// range allows 0.6 of overshoot past the highest and lowest nodes.
		float previous = landscape.GetPosition(-5).y;
		for (float x = -5f; x <= 35f; x += 0.05f)
		{
			float y = landscape.GetPosition(x).y;
			Assert.InRange(y, -1.6f, 2.6f);
			Assert.True(Mathf.Abs(y - previous) < 0.05f, "jump at " + x);
			previous = y;
		}
		// At x=5 the curve must rise toward the node at (10,2) rather than sag; at x=15 it must
		// stay between the heights of its neighbours, 2 and -1.
		Assert.InRange(landscape.GetPosition(5).y, 0.2f, 2f);
		Assert.InRange(landscape.GetPosition(15).y, -1f, 2f);
	}

	[Fact]
	public void GenerateSegmentsMakesEachChunkOnceAndDropsWhatIsFarBehind()
	{
		// The physics world comes from the FSWorldComponent on this object, read back through its
		// static PhysicsWorld.
		new GameObject("Physics", typeof(FSWorldComponent));
		FSWorld world = FSWorldComponent.PhysicsWorld;
		GameObject parent = new GameObject("Level");
		// Flat ground at y=1 from x=-100 to 300, so every chunk tested lies wholly inside the
		// nodes.
		SplineLandscape landscape = Landscape(-100, 1, 300, 1);

		// From -2 to 45 the test expects a chunk every 10 units, named by its start: -10, 0, 10,
		// 20, 30 and 40, six in all.
		landscape.GenerateSegments(-2f, 45f, 0.08f, false, parent, null);
		Assert.Equal(6, parent.transform.childCount);
		Assert.NotNull(parent.transform.FindChild("Segment -10"));
		Assert.NotNull(parent.transform.FindChild("Segment 40"));

		// Repeating the same range, or one inside it, must leave the same six chunks.
		landscape.GenerateSegments(-2f, 45f, 0.08f, false, parent, null);
		landscape.GenerateSegments(-1f, 44f, 0.08f, false, parent, null);
		Assert.Equal(6, parent.transform.childCount);

		// Chunks ending more than one chunk behind 38 go (-10, 0, 10); 20 stays; up to 80 are made
		landscape.GenerateSegments(38f, 85f, 0.08f, false, parent, null);
		// One frame runs before counting, as dropped chunks are expected gone only after it; the
		// seven left are 20 through 80.
		EngineHost.Frame(1f / 60f);
		Assert.Equal(7, parent.transform.childCount);
		Assert.Null(parent.transform.FindChild("Segment 10"));
		Assert.NotNull(parent.transform.FindChild("Segment 20"));
		Assert.NotNull(parent.transform.FindChild("Segment 80"));

		// A ball rests on the ground that is there and falls where it was dropped
		FSBody resting = Ball(world, 55f);
		FSBody falling = Ball(world, 15f);
		// 120 steps of 1/60 s are two seconds: the ball at x=55 settles with its centre 0.5 above
		// the y=1 ground, near 1.5, while the one at x=15 is over the dropped chunk 10 and falls
		// past -3.
		for (int i = 0; i < 120; i++)
		{
			world.Step(1f / 60f);
		}
		Assert.InRange(resting.Position.Y, 1.4f, 1.6f);
		Assert.True(falling.Position.Y < -3f);
	}

	/// <summary>
	/// A dynamic circle of radius 0.5 and density 1, dropped from y=3.
	/// </summary>
	static FSBody Ball(FSWorld world, float x)
	{
		FSBody ball = new FSBody(world);
		ball.CreateFixture(new CircleShape(0.5f, 1f));
		ball.BodyType = BodyType.Dynamic;
		ball.Position = new FVector2(x, 3f);
		return ball;
	}

	[Fact]
	public void LevelFilesAndHeadersAgree()
	{
		TextAsset headersText = Resources.Load("LevelHeaders") as TextAsset;
		List<LevelDefinition<string>> headers = Serializer.Deserialize<List<LevelDefinition<string>>>(headersText.text);
		Object[] files = Resources.LoadAll("Levels", typeof(TextAsset));
		// Headers and level files must match one to one, so the counts agree and each header names
		// a file that loads.
		Assert.Equal(files.Length, headers.Count);

		// One flag per tier 0 to 4; a tier outside that range throws here, and the final check
		// needs every tier used.
		bool[] tiers = new bool[5];
		for (int i = 0; i < headers.Count; i++)
		{
			LevelDefinition<string> header = headers[i];
			if (i > 0)
			{
				LevelDefinition<string> before = headers[i - 1];
				// Headers must be in strict order, by tier and then by sort within a tier, so two
				// equal sort values in one tier fail.
				Assert.True(before.tier < header.tier || (before.tier == header.tier && before.sort < header.sort), "order at " + header.level);
			}
			tiers[header.tier] = true;

			TextAsset file = Resources.Load("Levels/" + header.level, typeof(TextAsset)) as TextAsset;
			Assert.NotNull(file);
			LevelDefinitionSplineLandscape level = Serializer.Deserialize<LevelDefinitionSplineLandscape>(file.text);
			Assert.Equal(header.name, level.name);
			Assert.Equal(header.cost, level.cost);
			Assert.Equal(header.tier, level.tier);
			Assert.Equal(header.sort, level.sort);

			List<string> types = new List<string>();
			// The finish is the x of the last "finishline" item met in node order.
			float finish = 0f;
			foreach (LandscapeNode node in level.level.nodes)
			{
				foreach (LandscapeItemPlaced item in node.items)
				{
					types.Add(item.typeName);
					if (item.typeName == "finishline")
					{
						finish = item.pos.x;
					}
				}
			}
			Assert.Contains("startline", types);
			Assert.Contains("checkpoint", types);
			Assert.Contains("finishline", types);
			Assert.Contains("coin", types);
			Assert.Equal(finish, level.level.creationSettings.trackLengthInMetres);
			// The ground must run at least 50 units past the finish line.
			Assert.True(level.level.nodes[level.level.nodes.Count - 1].x >= finish + 50f, header.level + " ends too soon");
			Assert.NotNull(Resources.Load("Environments/" + level.level.environmentName));
		}
		Assert.Equal(new[] { true, true, true, true, true }, tiers);

		// The first header is the starting level: Mountains01, tier 0, at no cost.
		LevelDefinition<string> first = headers[0];
		Assert.Equal("Mountains01", first.level);
		Assert.Equal(0, first.tier);
		Assert.Equal(0, first.cost);
	}

	[Fact]
	public void LoadLevelPlacesTheItemsOnTheGround()
	{
		LevelGenerator generator = new LevelGenerator();
		// An unknown level name must give null.
		Assert.Null(generator.LoadLevel("NoSuchLevel"));

		SplineLandscape landscape = generator.LoadLevel("Mountains01");
		Assert.NotNull(landscape);
		Assert.Equal(2, Object.FindObjectsOfType<Checkpoint>().Length);
		Assert.True(Object.FindObjectsOfType<Collectable>().Length > 0);

		Checkpoint checkpoint = Object.FindObjectsOfType<Checkpoint>()[0];
		Vector3 pos = checkpoint.transform.position;
		// The checkpoint must sit on the ground, matching the curve's height at its x to three
		// decimals.
		Assert.Equal(landscape.GetPosition(pos.x).y, pos.y, 3);
	}
}
