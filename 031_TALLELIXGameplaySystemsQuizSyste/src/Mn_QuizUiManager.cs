/*
 * Scene-wide singleton that turns answer results into UI. It keeps one layout per answer count and
 * fills the chosen layout's Mn_Answer buttons with the current question's strings. It colors the
 * picked button, and optionally the correct one, and when feedback ends it hides the layout and
 * asks the controller for the next question. currentAnswers holds the buttons of the question on
 * screen and is cleared after each feedback, so GetAnswer searches only that question's strings.
 */
using System.Collections.Generic;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public class Mn_QuizUiManager : Mn_Singleton<Mn_QuizUiManager>
    {
        [SerializeField]
        public UnityEvent onEndAnswerFeedback;
        /// <summary>
        /// Keyed by how many answers a question offers, e.g. 4 for one correct and three wrong;
        /// each entry is a layout holding that many Mn_Answer children.
        /// </summary>
        [SerializeField]
        private S_Dictionary<int, GameObject> UIs;
        [SerializeField]
        private float feedbackTime = 1.5f;
        [SerializeField]
        private Color badlyRespondedColor;
        [SerializeField]
        private Color correctlyRespondedColor;
        [SerializeField] 
        private Mn_QuizController quizController;
        [SerializeField] 
        private Mn_Question currentQuestion;
        [SerializeField]
        private bool showCorrecftIfBadResponse;
        private GameObject currentUiActivated = null;
        private List<Mn_Answer> currentAnswers = new List<Mn_Answer>();
        public void HandleAnsweredCorrectly(string answer, float points)
        {
            GetAnswer(answer).OnCorrectlyFeedback(correctlyRespondedColor,feedbackTime);
        }
        public void HandleAnsweredBadly(string answer, float points) 
        {
            if (showCorrecftIfBadResponse)
            {
                // Highlights the correct button without its end event, so only the wrong button's
                // feedback moves the quiz on.
                GetAnswer(currentQuestion.GetInfo().correctAnswer).OnCorrectlyFeedback(correctlyRespondedColor, feedbackTime,false);
            }
            GetAnswer(answer).OnBadlyFeedback(badlyRespondedColor, feedbackTime);
        }
        public void HandleEndAnswerFeedback(Mn_Answer answerGaveEndFeedback)
        {
            onEndAnswerFeedback?.Invoke();
            // Cleared before the next question is prepared, so the new buttons fill the list
            // afresh.
            currentAnswers.Clear();
            // Hidden before the next layout is shown, which may be the same object when answer
            // counts match.
            currentUiActivated.SetActive(false);
            quizController.PrepareNewQuestion();

        }
        public void PrepareUiForNewQuestion(Mn_Question question)
        {
            S_Question info = question.GetInfo().GetClone();
            // The dictionary needs an entry for every answer count the quiz uses.
            GameObject currentUi = UIs[info.AnswerNumber()];
            PrepareAnswers(currentUi, question, info);
            currentUi.SetActive(true);
            currentUiActivated = currentUi;
        }
        /// <summary>
        /// A question that passes CheckQuestion has no repeated strings, so the first match is the
        /// only one.
        /// </summary>
        public Mn_Answer GetAnswer(string answer)
        {
            foreach (Mn_Answer ans in currentAnswers)
            {
                if (ans.GetAnswerString()== answer)
                {
                    return ans;
                }
            }
            Debug.LogError("Error! Didn't found an answer monobehaviour with the answer" + answer);
            return null;
        }
        private void PrepareAnswers(GameObject parent, Mn_Question questionOwner ,S_Question info)
        {
            List<string> stringInOrder = new List<string>();
            foreach (string ans in info.wrongAnswers) {
                stringInOrder.Add(ans);
            }
            // correctAnswerPos is an index into the full list; e.g. wrong {"x","y","z"} with
            // position 1 gives {"x", correct, "y", "z"}. It must lie between 0 and the
            // wrong-answer count for Insert to accept it.
            stringInOrder.Insert(info.correctAnswerPos, info.correctAnswer);
            if (info.answersRandomPosition)
            {
                // Shuffling after the insert makes correctAnswerPos no longer decide where the
                // correct answer appears.
                stringInOrder.Shuffle();
            }
            // Inactive ones too: the layout is still hidden here (it was hidden after the last answer).
            Mn_Answer[] answers = parent.GetComponentsInChildren<Mn_Answer>(true);
            // On a mismatch the error is only logged, and the loop below still pairs buttons with
            // strings by index.
            if (answers.Length != stringInOrder.Count)
            {
                Debug.LogError("Error! Answer Mono founded are "+answers.Length+ " and the string list are "+ stringInOrder.Count);
            }
            // Buttons take strings in the order GetComponentsInChildren returns them, which is
            // depth-first through the hierarchy.
            for(int i = 0; i < answers.Length; i++)
            {
                answers[i].Init(questionOwner, stringInOrder[i]);
                currentAnswers.Add(answers[i]);
            }
        }

    }
}
