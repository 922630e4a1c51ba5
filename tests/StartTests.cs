using Telolet;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void PlayStartsTheRaceWithTheBus()
	{
		GameController game = Play();
		Assert.True(game.started);
		Assert.Equal("bus_1", game.player.data.id);
	}
}
