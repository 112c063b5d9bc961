using System.Collections.Generic;
using ProGamesKit.UI;
using UnityEngine;
using Xunit;

// The menus' item selectors, on a bare UI
public class SelectorTests : EngineTest
{
	public SelectorTests()
	{
		new GameObject("UICamera", typeof(Camera), typeof(UISystem)).GetComponent<Camera>().orthographicSize = 10;
		EngineHost.Frame(1 / 60f);
	}

	static T Add<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(T)).GetComponent<T>();
	}

	[Fact]
	public void SwipeSelectorGivenNewItemsRemovesTheOldOnes()
	{
		RacingSwipeSelector selector = Add<RacingSwipeSelector>("Selector");
		UIElement old = Add<UIElement>("Old");
		selector.InitialiseItemList(new[] { old }, 16f);
		selector.InitialiseItemList(new[] { Add<UIElement>("New") }, 16f);
		EngineHost.Frame(1 / 60f);

		Assert.True(old == null);
	}

	[Fact]
	public void ListSelectorGivenNoItemsShowsNoArrows()
	{
		RacingListSelector selector = Add<RacingListSelector>("Selector");
		selector.nextButtonTemplate = selector.prevButtonTemplate = Add<UIButton>("Arrow");
		selector.CreateItemList(new List<object>(), 0);
		EngineHost.Frame(1 / 60f);

		Assert.True(UISystem.Element("ListNext").IsHidden);
		Assert.True(UISystem.Element("ListPrev").IsHidden);
	}
}
