using Fenestro;
using Xunit;

namespace Fenestra.Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleScreenFadesIntoMainWithThePlayerStandingOnItsGround()
        {
            using (Engine game = Play.Start())
            {
                Assert.True(game.displayTitleScreen);
                game.Frames(5 * 60 + 1);
                Assert.False(game.displayTitleScreen);
                game.Frames(60);
                // main.xml's ground has its top at y = 640; the player's body reaches 29 px below its centre.
                Assert.InRange(game.player.pos.Y, 605, 612);
                Assert.Equal(0, game.player.body.LinearVelocity.Y, 2);
                // Making the player's body leaves no body behind that belongs to no entity.
                Assert.DoesNotContain(game.world.TestPointAll(Microsoft.Xna.Framework.Vector2.Zero), f => f.Body.UserData == null);
            }
        }
    }
}
