using LaundryBear;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J1: the loader scene boots the services and hands over to the main menu.</summary>
[Collection("engine")]
public class BootTests
{
	[Fact]
	public void BootLoadsServicesAndOpensTheMainMenu()
	{
		Assert.True(GameHost.Boot());
		Assert.Equal(ServiceLocator.ServiceInitializationStatus.INITIALIZED, ServiceLocator.IsInitialized);
		Assert.NotNull(Services.DataManager.DataLibrary);
		Assert.NotNull(Services.AudioManager);
		Assert.NotNull(Services.ServiceManager);
		Assert.True(QuestLibrary.servicesAndGameRunning);
		Assert.Equal("NewMainMenu", SceneManager.GetActiveScene().name);
	}
}
