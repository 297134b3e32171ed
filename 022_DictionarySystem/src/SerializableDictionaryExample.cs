using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.DictionarySystem;

/// <summary>
/// Demo of the pair list in use; run it with the serialized list already present, as the Inspector
/// normally provides it.
/// </summary>
public class SerializableDictionaryExample : MonoBehaviour
{
    [SerializeField]
    S_Dictionary<string, int> playerScores;

    void Start()
    {
        // Adding elements to the dictionary
        playerScores.Add("Player1", 100);
        playerScores.Add(new BiType<string, int>("Player2", 200));
        playerScores.Add("Player3", 150);

        // Accessing keys and values
        List<string> playerNames = playerScores.Keys();
        List<int> playerScoresValues = playerScores.Values();

        // Display keys and values
        Debug.Log("Keys: " + string.Join(", ", playerNames));
        Debug.Log("Values: " + string.Join(", ", playerScoresValues));

        // Retrieving a value by key
        int player1Score = playerScores.GetValue("Player1");
        Debug.Log("Player1 Score: " + player1Score);

        // Retrieving a key by value
        string playerWithScore200 = playerScores.GetKey(200);
        Debug.Log("Player with score 200: " + playerWithScore200);

        // Removing an element by key
        playerScores.RemoveKey("Player2");

        // Removing an element by value
        playerScores.RemoveValue(150);

        // Checking if the key exists
        bool isPlayer1Exists = playerScores.HasKey("Player1");  // True
        // False because Player2, the only holder of 200, was removed above.
        bool isScore200Exists = playerScores.HasValue(200);     // False

        // Display existence checks
        Debug.Log("Has Player1: " + isPlayer1Exists);
        Debug.Log("Has Score 200: " + isScore200Exists);

        // Clear the dictionary
        playerScores.Clear();
        Debug.Log("Dictionary is empty: " + (playerScores.list.Count == 0));
    }
}
