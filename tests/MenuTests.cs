// Menu, ads, shop, find game, lobby, chat, from the start through typed commands.
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play {
	const string ad = "Advertisement: showing default ad";

	// Menu -> Lobby -> Menu again: a later Menu start; returns what it printed.
	static string Restart() {
		return Do("MenuManager.FindGame", "wait 1", "LobbyManager.Disconnect", "wait 1");
	}

	// The texts under the chat's content.
	static string[] Chat() {
		// One entry per child of the chat content, in child order.
		return Named("Chat Content").transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text).ToArray();
	}

	[Fact]
	public void Menu_ConnectsAndRestoresSavedSettings() {
		MenuManager menu = Find<MenuManager>();
		Assert.False(menu.connection.activeSelf);
		Assert.True(menu.menu.activeSelf);
		// The fresh Menu start: the local player is the only one online and none are playing.
		Assert.Equal("1 Players Online 0 Playing", menu.info.text);
		Assert.Matches("^Player[0-9]+$", menu.usernameField.text);
		// The defaults are quality 3, sensitivity 0.2 and distance 500; the quality slider's value
		// is also applied to QualitySettings.
		Assert.Equal(3, menu.graphicsQualitySlider.value);
		Assert.Equal(0.2f, menu.lookSensitivitySlider.value);
		Assert.Equal(500, menu.renderingDistanceSlider.value);
		Assert.Equal(3, QualitySettings.GetQualityLevel());
		Do("MenuManager.OpenSettings");
		Assert.True(menu.settings.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		// Each typed field is applied at once, as the quality level shows before any restart.
		Do("text Username Zed", "text Graphics Quality 5", "text Look Sensitivity 0.7", "text Rendering Distance 800");
		Assert.Equal(5, QualitySettings.GetQualityLevel());
		Do("MenuManager.OpenMainMenu", "MenuManager.OpenShop");
		Assert.True(menu.shop.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Do("MenuManager.OpenMainMenu");
		Assert.True(menu.mainMenu.activeSelf);
		Assert.False(menu.shop.activeSelf || menu.settings.activeSelf);

		Restart();
		// The Menu is rebuilt on restart, so the old reference is stale and the saved values must
		// be read from the new one.
		menu = Find<MenuManager>();
		Assert.Equal("Zed", menu.usernameField.text);
		Assert.Equal(5, menu.graphicsQualitySlider.value);
		Assert.Equal(0.7f, menu.lookSensitivitySlider.value);
		Assert.Equal(800, menu.renderingDistanceSlider.value);
		Assert.Equal(5, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void Ads_OnAlternateStartsAndNeverWithNoAds() {
		// Starts alternate: the first start shows the ad, the second none, the third one again;
		// after NoAds, none.
		Assert.Contains(ad, started);
		Assert.DoesNotContain(ad, Restart());
		Assert.Contains(ad, Restart());
		PlayerPrefs.SetInt("NoAds", 1);
		Assert.DoesNotContain(ad, Restart());
		Assert.DoesNotContain(ad, Restart());
	}

	[Fact]
	public void Shop_DeclinedPurchaseLeavesAdsApprovedStopsThem() {
		// The store declines by default, so no NoAds key is written.
		Assert.Contains("OnPurchaseFailed: FAIL. Product: 'noads', PurchaseFailureReason: PaymentDeclined", Do("IAPManager.BuyNoAds"));
		Assert.False(PlayerPrefs.HasKey("NoAds"));
		Restart();
		// Approval is static state shared by later tests, so it is reset in finally even when the
		// assertion throws.
		UnityPurchasing.approve = true;
		try {
			Assert.Contains("ProcessPurchase: PASS", Do("IAPManager.BuyNoAds"));
		}
		finally {
			UnityPurchasing.approve = false;
		}
		Assert.Equal(1, PlayerPrefs.GetInt("NoAds"));
		// the 3rd start would show one
		Assert.DoesNotContain(ad, Restart());
	}

	[Fact]
	public void FindGame_CreatesVisibleRoomAndLoadsLobby() {
		Do("MenuManager.FindGame", "wait 1");
		Assert.True(PhotonNetwork.room.IsVisible);
		// Finding a game creates a visible 16-player room with the local player as master client.
		Assert.Equal(16, PhotonNetwork.room.MaxPlayers);
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.NotNull(Find<LobbyManager>());
	}

	[Fact]
	public void Lobby_CountdownLoadsWorld() {
		Do("MenuManager.FindGame", "wait 1");
		LobbyManager lobby = Find<LobbyManager>();
		Vector3 p = lobby.localPlayer.transform.position;
		// Only x and z are compared, so the player may sit at any height above its spawn point.
		Assert.Contains(lobby.spawnPoints, s => new Vector2(s.position.x - p.x, s.position.z - p.z).magnitude < 0.01f);
		Assert.Equal("WAITING ANOTHER PLAYER TO JOIN", lobby.lobbyInfo.text);
		Do("LobbyManager.Pause");
		Assert.False(lobby.hud.activeSelf);
		Assert.True(lobby.pause.activeSelf);
		Do("LobbyManager.Resume");
		Assert.True(lobby.hud.activeSelf);
		Assert.False(lobby.pause.activeSelf);
		Do("remote Bob join");
		// The countdown starts only when a second player joins; at 29.8 s there is no world yet,
		// and by 30.1 s it is loading and the room is hidden.
		Assert.Equal("THE MATCH WILL START IN 30 SECONDS, GET READY!", lobby.lobbyInfo.text);
		Do("wait 29.8");
		Assert.Null(Find<GameManager>());
		Do("wait 0.3");
		Assert.True(lobby.loading.activeSelf);
		Assert.False(PhotonNetwork.room.IsVisible);
		Assert.NotNull(Find<GameManager>());
	}

	[Fact]
	public void Lobby_CountdownStopsWhenPlayerLeaves() {
		// Bob leaves 10 s into the countdown; 25 s later, 35 s in all, the world still has not
		// loaded and the room stays visible.
		Do("MenuManager.FindGame", "wait 1", "remote Bob join", "wait 10", "remote Bob leave");
		Assert.Equal("WAITING ANOTHER PLAYER TO JOIN", Find<LobbyManager>().lobbyInfo.text);
		Do("wait 25");
		Assert.Null(Find<GameManager>());
		Assert.True(PhotonNetwork.room.IsVisible);
		Do("LobbyManager.Disconnect", "wait 1");
		Assert.NotNull(Find<MenuManager>());
	}

	[Fact]
	public void Chat_ShowsMessagesForEightSecondsInLobbyAndWorld() {
		Do("MenuManager.FindGame", "wait 1", "remote Bob join");
		// The first pass runs in the lobby; its 8 s and 25 s waits take the countdown past 30 s,
		// so the second pass runs in the world.
		for(int i = 0; i < 2; i++) {
			Assert.Equal(i == 1, Find<GameManager>() != null);
			Do("text Chat Input hello", "ChatManager.SendMessage", "remote Bob spawn", "rpc Bob SendMessage Bob hi");
			// The own message comes first, then Bob's, and both are gone after 8 s.
			Assert.Equal(new[] { Name() + ": hello", "Bob: hi" }, Chat());
			Do("wait 8");
			Assert.Empty(Chat());
			Do("wait 25");
		}
		// nor from a dead player
		Do($"rpc {Name()} Damage 100 Bob Spine 0 0 1 10", "text Chat Input gg", "ChatManager.SendMessage");
		Assert.Empty(Chat());
	}

	[Fact]
	public void Chat_EmptyMessageIsNotSent() {
		// Sending with an empty input adds no line.
		Do("MenuManager.FindGame", "wait 1", "ChatManager.SendMessage");
		Assert.Empty(Chat());
	}
}
