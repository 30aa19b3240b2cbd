/*
 * Holds the string names shared with the web client. These are a registration name, a callback
 * name, and message-type constants grouped by the direction a message travels.
 */
namespace IxnoLin.Bridge;

/// <summary>Message names exchanged with the web client.</summary>
public static class CadProtocol
{
    public const string RegisterName = "rhino";
    public const string Cad2JsCallback = "fromRhino";

    /// <summary>
    /// Message types the CAD side sends to the web client.
    /// </summary>
    public static class Cad2Js
    {
        public const string UpdatePartialState = "UPDATE_PARTIAL_STATE";
        public const string NavigateToProject = "NAVIGATE_TO_PROJECT";
        public const string NavigateToBuildingVariant = "NAVIGATE_TO_BUILDING_VARIANT";
        public const string Refresh = "REFRESH";
    }

    /// <summary>
    /// Message types the web client sends back to the CAD side, such as linking, uploading and
    /// syncing.
    /// </summary>
    public static class Js2Cad
    {
        public const string Loaded = "LOADED";
        public const string LinkBuildingVariant = "LINK_BUILDING_VARIANT";
        public const string UnlinkBuildingVariant = "UNLINK_BUILDING_VARIANT";
        public const string UploadBuildingVariant = "UPLOAD_BUILDING_VARIANT";
        public const string CreateQuantityUnitMaterial = "CREATE_QUANTITY_UNIT_MATERIAL";
        public const string SyncAllQuantityDerivativeSystems = "SYNC_ALL_QUANTITY_DERIVATIVE_SYSTEMS";
    }
}
