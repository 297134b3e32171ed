/*
 * Turns one chat message string into a pooled speech-bubble object. By length, it picks a single
 * bubble, an upper-plus-lower pair, or an upper and a lower section with any number of middle
 * sections between them. BuildMessage returns both the root object to place in the chat and the
 * Mn_Message that carries the send time and read marker; for split messages this is the bottom
 * section. Text and background colour are set through Mn_CloudSection.Init with messageColor.
 */
using System;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.PoolingSystem;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_ChatBuilder : MonoBehaviour
    {

        [SerializeField]
        private Color messageColor = Color.white;

        /// <summary>
        /// Character limits per section: up to maxCharactersForUnique fits one bubble. Longer text
        /// puts the first maxCharactersForUp characters on top and up to the last
        /// maxCharactersForDown at the bottom, with any rest in middle chunks of
        /// maxCharactersForMiddle.
        /// </summary>
        [SerializeField]
        private int maxCharactersForUnique = 60;

        [SerializeField]
        private int maxCharactersForUp = 191;

        [SerializeField]
        private int maxCharactersForMiddle = 191;

        [SerializeField]
        private int maxCharactersForDown = 207;


        [SerializeField]
        private Mn_Pooler uniquePooler;

        [SerializeField]
        private Mn_Pooler upDownPooler;

        [SerializeField]
        private Mn_Pooler middlePooler;

        public Tuple<GameObject, Mn_Message> BuildMessage(string message, S_TimeAPIResponse momentSent)
        {
            int messageLenght = message.Length;

            // With the defaults, 60 characters or fewer gives one bubble, 61 to 398 (191 + 207)
            // gives two sections, and 399 or more adds middle sections.
            if (messageLenght <= maxCharactersForUnique)
            {
                return BuildSingleSection(message, momentSent);
            }
            else if (messageLenght <= maxCharactersForUp + maxCharactersForDown)
            {
                return BuildDoubleSection(message, momentSent);
            }
            else
            {
                return BuildMultiSection(message, momentSent);
            }
        }

        private Tuple<GameObject, Mn_Message> BuildSingleSection(string message, S_TimeAPIResponse momentSent)
        {
            Mn_Message messageComponent = uniquePooler.GetFirstAvailableComponent<Mn_Message>();
            uniquePooler.ActivateComponent<Mn_Message>(messageComponent, true);
            messageComponent.Init(momentSent);
            Mn_CloudSection cloudSection = messageComponent.GetComponent<Mn_CloudSection>();
            cloudSection.Init(message, messageColor);
            return new Tuple<GameObject, Mn_Message>(messageComponent.gameObject, messageComponent);
        }

        private Tuple<GameObject, Mn_Message> BuildDoubleSection(string message, S_TimeAPIResponse momentSent)
        {
            // Ottieni il contenitore da upDownPooler
            GameObject containerGO = upDownPooler.GetFirstAvailableObject();

            // Ottieni le componenti Mn_CloudSection dall'oggetto e dai suoi figli
            var cloudSections = new System.Collections.Generic.List<Mn_CloudSection>(containerGO.GetComponentsInChildren<Mn_CloudSection>());

            // Dividi il messaggio in due sezioni basandoti sui limiti di caratteri
            string upperText = message.Substring(0, Mathf.Min(maxCharactersForUp, message.Length));
            // For lengths 61 to 191 the whole text lands in the upper section and the lower one
            // gets an empty string; for example, 250 characters gives 191 on top and 59 below.
            string lowerText = message.Length > maxCharactersForUp ? message.Substring(maxCharactersForUp) : string.Empty;

            // Assegna i testi alle sezioni
            if (cloudSections.Count >= 2)
            {
                cloudSections[0].Init(upperText, messageColor);
                cloudSections[1].Init(lowerText, messageColor);

                // Imposta l'orario solo sulla sezione inferiore
                var lowerSectionMessage = cloudSections[1].GetComponent<Mn_Message>();
                lowerSectionMessage.Init(momentSent);
            }


            // Restituisci il messaggio principale (inferiore)
            return new Tuple<GameObject, Mn_Message>(containerGO, cloudSections[1].GetComponent<Mn_Message>());
        }

        private Tuple<GameObject, Mn_Message> BuildMultiSection(string message, S_TimeAPIResponse momentSent)
        {
            // Ottieni un oggetto da upDownPooler
            GameObject containerGO = upDownPooler.GetFirstAvailableObject();
            var containerAutoResize = containerGO.GetComponent<Mn_VerticalAutoResize>();
            // Divide il messaggio in tre parti
            string upperText = message.Substring(0, Mathf.Min(maxCharactersForUp, message.Length));
            // The lower text is the last maxCharactersForDown characters; 700 characters with the
            // defaults gives lowerStartIndex 493 and a 207-character bottom.
            int lowerStartIndex = Mathf.Max(message.Length - maxCharactersForDown, 0);
            string lowerText = message.Substring(lowerStartIndex);

            int middleLength = upperText.Length;
            int middleEndIndex = lowerStartIndex;
            // The middle text spans from the end of the upper part to the start of the lower part:
            // 700 characters gives 493 - 191 = 302, and 500 gives 102. Max keeps the count at zero
            // if the two parts would overlap.
            int middleCount = Mathf.Max(0, middleEndIndex - middleLength);
            string middleText = middleCount > 0 ? message.Substring(middleLength, middleCount) : string.Empty;


            // Gestisci le sezioni intermedie dinamicamente
            int startChildIndex = 1;

            // The middle text is consumed in chunks of at most maxCharactersForMiddle, so 302
            // characters become chunks of 191 and 111. They are passed to AddItem with indices 1
            // and 2, one past the upper section and increasing per chunk.
            while (!string.IsNullOrEmpty(middleText))
            {
                string middleChunk = middleText.Substring(0, Mathf.Min(maxCharactersForMiddle, middleText.Length));
                middleText = middleText.Substring(middleChunk.Length);

                // Ottieni una nuova sezione dal middlePooler
                GameObject middleSection = BuildMiddleSection(middleChunk, messageColor);
                containerAutoResize.AddItem(middleSection, startChildIndex);
                startChildIndex++;
            }

            // Assegna i testi alle sezioni del container
            var cloudSections = new System.Collections.Generic.List<Mn_CloudSection>(containerGO.GetComponentsInChildren<Mn_CloudSection>());

            // Controlla che ci siano almeno 2 sezioni nel container
            if (cloudSections.Count >= 2)
            {
                cloudSections[0].Init(upperText, messageColor);
                cloudSections.Last().Init(lowerText, messageColor);

                var lowerSectionMessage = cloudSections.Last().GetComponent<Mn_Message>();
                lowerSectionMessage.Init(momentSent);

            }

            
            // Restituisci il messaggio principale (inferiore)
            return new Tuple<GameObject, Mn_Message>(containerGO, cloudSections.Last().GetComponent<Mn_Message>());
        }

        /// <summary>
        /// Activates a pooled middle section and fills its text and colour; the caller decides
        /// where it goes in the container.
        /// </summary>
        private GameObject BuildMiddleSection(string message, Color color)
        {
            // Ottieni un oggetto dal middlePooler
            Mn_CloudSection section = middlePooler.GetFirstAvailableComponent<Mn_CloudSection>();
            middlePooler.ActivateComponent<Mn_CloudSection>(section, true);

            // Inizializza il testo
            section.Init(message, color);
            return section.gameObject;
        }
    }
}
