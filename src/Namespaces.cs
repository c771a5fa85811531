// Namespaces that files name only in a using; the types they use stand elsewhere.
namespace CoreUtils.Consts.Error { }
namespace DALMEVIA.PCSuit.Core { }
namespace DALMEVIA.PCSuit.Utilities { }
namespace PCSuitLibary.Network.ConnectionService { }
namespace PCSuitLibary.Model.Common { }
namespace PCSuitLibary.AdbClient { }
namespace PCSuitLibary.AdbSocket { }
namespace CoreUtils.Network.Protocols { }
namespace Utils { }
