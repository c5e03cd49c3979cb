// Connection phase of ManagerNetwork.
public enum NetworkManagerState
{
	NULL,
	WAIT_MASTER_SERVER_ADDRESS,
	CHECK_PLAYER_PROFILE,
	DOWNLOAD_NEW_VERSION,
	OFFLINE,
}
