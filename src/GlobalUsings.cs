// One thing under several names: the callers' names point at the existing, fuller classes.
global using LogEx = DALMEVIA.PCSuit.LogEx;
global using Config = DALMEVIA.PCSuit.Config;
global using FileUtil = DALMEVIA.PCSuit.FileUtil;
global using FileEncoding = DALMEVIA.PCSuit.FileEncoding;
global using UserSettings = DALMEVIA.PCSuit.UserSettings;
global using TypeConvert = CoreUtils.Common.TypeConvert;
global using HttpService = DALMEVIA.PCSuit.Protocols.HttpService;
global using ITCPConnection = DALMEVIA.PCSuit.TCPConnectionClient;
global using IDeviceMonitor = DALMEVIA.PCSuit.DeviceManagerEx;
global using LocalDiskConnectionHelper = DALMEVIA.PCSuit.LocalDiskModel;
global using ZipandUnZip = DALMEVIA.PCSuit.ZipandUnZip;
global using AndroidDataTables = CoreUtils.Consts.AndroidDataTables;
