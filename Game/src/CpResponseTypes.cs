/*
 * Plain [Serializable] types with public fields, so Unity's JsonUtility can map JSON keys such as
 * hostId and room onto them.
 */
using System;

[Serializable] public class HostRegisterResp { public string hostId; public string room; }
[Serializable] public class ClaimResp { public string hostId; public string room; }
[Serializable] public class OkResp { public bool ok; }
[Serializable] public class HostIdBody { public string hostKey; }
[Serializable] public class LeaveBody { public string room; public string hostId; }
