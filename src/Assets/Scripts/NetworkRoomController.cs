/*
 * Drives the connection menu on top of NetworkManager: the player picks host, client or dedicated
 * server with buttons or the H, C and S keys, and X or the stop button ends the session. The port
 * and address come from input fields, and the username is kept in PlayerPrefs. The playing, host,
 * client and serverOnly flags decide which keys respond and what stopping does, and the connect
 * and disconnect callbacks show or hide the main screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;

public class NetworkRoomController : NetworkManager
{

    public NetworkManager networkManager;
    public TMP_InputField usernameInput;
    public TMP_InputField portInput;
    public TMP_InputField ipInput;
    public string username;
    NetworkClient thisClient;
    public bool thisServer;
    public Canvas mainScreen;
    public bool typing;
    public GameObject serverStopButton;
    bool serverOnly;
    bool host;
    bool client;
    bool playing;

    // Start is called before the first frame update
    void Start()
    {
        networkManager = this.gameObject.GetComponent<NetworkManager>();
        // Falls back to Player when no username has been saved.
        username = PlayerPrefs.GetString("username", "Player");
        usernameInput.text = username;

    }

    // Update is called once per frame
    void Update()
    {
        // While typing is set, letters entered in the input fields do not start a session, and
        // once playing is set a second session cannot be started.
        if (!typing && !playing)
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                HostPressed();
            }
            else if (Input.GetKeyDown(KeyCode.C))
            {
                ClientPressed();
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                ServerOnlyPressed();
            }
        }
        if (Input.GetKeyDown(KeyCode.X))
        {
            if (serverOnly)
            {
                StopServerOnly();
            }
            else if (host || client)
            {
                StopGamePlay();
            }
        }
    }

    public void UsernameChanged()
    {
        username = usernameInput.text;
        PlayerPrefs.SetString("username", username);
    }

    public void HostPressed()
    {
        PlayerPrefs.Save();
        playing = true;
        host = true;
        // int.Parse throws on text that is not a whole number, so the host does not start.
        networkPort = int.Parse(portInput.text);
        username = usernameInput.text;
        Debug.Log("starting host");
        StartHost();
        serverStopButton.gameObject.SetActive(true);
    }
    public void ClientPressed()     //called when the player clicks the client button in the menu
    {
        PlayerPrefs.Save();
        playing = true;
        client = true;
        networkPort = int.Parse(portInput.text);
        networkAddress = ipInput.text;
        // The returned client is kept so ConnectionTimeout can check whether it ever connected.
        thisClient = StartClient();
        serverStopButton.gameObject.SetActive(true);
        StartCoroutine(ConnectionTimeout());
    }

    public void ServerOnlyPressed()  //called when the player clicks serveronly. essentially the same as host, but intended for dedicated servers
    {
        PlayerPrefs.Save();
        // playing is left false here, so H, C and S stay active while the dedicated server runs.
        networkPort = int.Parse(portInput.text);
        serverStopButton.SetActive(true);
        serverOnly = true;
        StartServer();
    }

    public void StopGamePlay()      //player stops playing by pressing x
    {
        Debug.Log("Stopping game play");
        // thisServer selects a full host and server shutdown; otherwise only the client
        // disconnects. Either way the menu comes back and the session flags clear.
        if (thisServer)
        {
            Debug.Log("Stopping server");
            StopHost();
            StopServer();
            thisServer = false;
        }
        else
        {
            Debug.Log("Disconnecting client");
            StopClient();
        }
        mainScreen.gameObject.SetActive(true);
        serverStopButton.gameObject.SetActive(false);
        host = false;
        client = false;
        playing = false;
    }

    public void StopServerOnly() //stops the server if the server was started, not hosted, by the player.
    {
        StopServer();
        serverStopButton.SetActive(false);
        serverOnly = false;
        playing = false;
    }

    IEnumerator ConnectionTimeout()
    {
        yield return new WaitForSeconds(5);
        // After 5 seconds an unconnected client is dropped and the menu restored.
        if (!thisClient.isConnected)
        {
            Debug.Log("Connection timeout");
            thisClient.Disconnect();
            mainScreen.gameObject.SetActive(true);
            serverStopButton.gameObject.SetActive(false);
            playing = false;
        }
    }

    public void StartTyping()
    {
        typing = true;
    }

    public void StopTyping()
    {
        PlayerPrefs.Save();
        typing = false;
    }

    public override void OnClientDisconnect(NetworkConnection connection)
    {
        base.OnClientDisconnect(connection);
        mainScreen.gameObject.SetActive(true);
        serverStopButton.SetActive(false);
        playing = false;
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        // The main screen is hidden only once a client connection succeeds.
        mainScreen.gameObject.SetActive(false);
    }
}
