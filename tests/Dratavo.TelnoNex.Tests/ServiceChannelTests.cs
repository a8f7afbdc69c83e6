using Dratavo.TelnoNex.DataTypes;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    public interface IGreetingService
    {
        string Greet(string name);
    }

    public interface IFriendlyGreetingService : IGreetingService
    {
        string Welcome(string name);
    }

    public interface IReceptionService : IFriendlyGreetingService
    {
        string Farewell(string name);
    }

    public class ServiceChannelTests
    {
        [Fact]
        public void Channel_is_made_for_an_interface_with_two_levels_of_base_interfaces()
        {
            // IReceptionService sits two interface levels above IGreetingService. The factory must
            // handle methods inherited through both levels.
            var channel = ServiceChannelFactory.CreateChannel<IReceptionService>(null, false);

            Assert.NotNull(channel);
        }
    }
}
