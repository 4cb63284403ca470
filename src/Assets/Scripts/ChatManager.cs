/*
 * Sends and shows chat lines: SendMessage broadcasts the typed text with the sender's nickname
 * through an RPC on the local player's PhotonView, and AddMessage turns a received line into a
 * temporary text row. The local player is taken from the scene's GameManager, or from its
 * LobbyManager when there is no GameManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour {

    public InputField chatInputField;

    public GameObject message;
    public Transform chatContent;

    private GameManager manager;
    private GameObject localPlayer;

    void Start() {
        manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
    }

    void Update() {
        // Retried every frame until found, because the player object may not exist yet when Start
        // runs.
        if(localPlayer == null) {
            if(manager != null) localPlayer = manager.localPlayer;
            else localPlayer = GameObject.FindGameObjectWithTag("Manager").GetComponent<LobbyManager>().localPlayer;
        }
    }

    public void SendMessage() {

        if(chatInputField.text.Length > 0 && localPlayer != null) {
            localPlayer.GetComponent<PhotonView>().RPC("SendMessage", PhotonTargets.All, localPlayer.GetComponent<PhotonView>().owner.NickName, chatInputField.text);
            chatInputField.text = string.Empty;
        }
    }

    public void AddMessage(string username, string content) {
        GameObject newMessage = Instantiate(message);
        newMessage.transform.SetParent(chatContent);
        // SetParent keeps the world scale by default, so the local scale is set back to one to fit
        // the chat layout.
        newMessage.transform.localScale = Vector3.one;
        newMessage.transform.SetAsLastSibling();
        newMessage.GetComponent<Text>().text = username + ": " + content;
        // Each row removes itself after 8 seconds, so the chat shows only recent lines.
        Destroy(newMessage, 8);
    }

}
