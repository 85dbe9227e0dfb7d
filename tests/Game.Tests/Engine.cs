using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: NoUnlistedPanels]

[CollectionDefinition("engine")]
public class EngineCollection
{
}

/// <summary>After every test: the game asked for no panel that the UI library does not list.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class NoUnlistedPanelsAttribute : BeforeAfterTestAttribute
{
	public override void After(MethodInfo methodUnderTest)
	{
		lock (Host.Errors)
		{
			Assert.Empty(Host.Errors.FindAll(e => e.Contains("is not in UILibrary")));
		}
	}
}
