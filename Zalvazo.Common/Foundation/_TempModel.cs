// TEMPORARY: minimal model declarations until helper B's Zalvazo.Common/Model lands; delete then.
namespace SaiNode.Schema.SD
{
	public partial class Controller { }
	public partial class Profile { }
	public partial class Shift { }
}
namespace Zalvazo.DeviceSeeds
{
	public partial class Seed { }
}
