/*
 * Runs one quiz from start to end. Init copies the quiz (possibly trimmed and shuffled), queues
 * its questions and sums the best and worst totals. Each PrepareNewQuestion moves one queued
 * question into the shared Mn_Question and has the UI manager lay it out, until the queue is empty
 * and onEndedQuiz reports the maximum, minimum and gained points. GainPoints adds up the points it
 * is passed, and the UI manager calls PrepareNewQuestion again after each answer's feedback ends.
 */
using System.Collections.Generic;
using TALLELIX.UIModule.SliderSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public class Mn_QuizController : MonoBehaviour
    {
        [SerializeField]
        private Mn_Question currentQuestion;
        private S_Quiz info;
        private float pointsGained;
        private float maxPoints;
        private float minimumPoints;
        private List<S_Question> questionsToAppear = new List<S_Question>();
        private int questionCurrentNumber;
        private int questionTotalNumber;
        [SerializeField]
        private Mn_SliderController questionNumberSlider;
        [SerializeField]
        public UnityEvent<Mn_QuizController, float, float, float> onEndedQuiz;
        [SerializeField]
        public UnityEvent<float> onPointsGained;
        [SerializeField]
        public bool useCustomCount;
        [SerializeField]
        public int minQuestions;
        [SerializeField]
        public int maxQuestions;
        /// <summary>
        /// Starts from an empty question list and zero counts, so a second quiz keeps nothing of
        /// the one before.
        /// </summary>
        public void Init(S_Quiz _info)
        {
            // With useCustomCount the clone keeps a number of questions between minQuestions and
            // maxQuestions, capped by how many the quiz has.
            info = _info.GetClone(minQuestions, maxQuestions, useCustomCount);
            questionsToAppear.Clear();
            questionCurrentNumber = questionTotalNumber = 0;

            foreach (S_Question question in info.questions)
            {
                questionsToAppear.Add(question);
                questionTotalNumber++;
            }
            if (questionNumberSlider!=null)
            {
                // The slider's top becomes the question count, e.g. 5 for five queued questions;
                // BuildNewQuestion then moves it to 1, 2 and so on as questions are drawn.
                questionNumberSlider.maxValue = questionTotalNumber;
            }
            // Sums over the clone only, so a trimmed quiz reports totals for the questions
            // actually asked.
            maxPoints = info.MaximumPointsReachable();
            minimumPoints = info.MinimumPointsReachable();
            pointsGained = 0;
        }
        public void PrepareNewQuestion()
        {
            if (questionsToAppear.Count == 0)
            {
                // Reached on the call after the last question, so the end event follows that
                // question's feedback.
                onEndedQuiz?.Invoke(this, maxPoints, minimumPoints, pointsGained);
                return;
            }
            BuildNewQuestion();
            Mn_QuizUiManager.Instance.PrepareUiForNewQuestion(currentQuestion);
        }
        private void BuildNewQuestion() 
        {   
            questionCurrentNumber++;
            if (questionNumberSlider != null)
            {
                questionNumberSlider.UpdateSliderToValue(questionCurrentNumber);
            }
            S_Question newQuestion;
            if (info.randomPositions)
            {
                newQuestion = questionsToAppear.RandomElement();
            }
            else
            {
                newQuestion = questionsToAppear[0];
            }
            // Removal goes by struct value; each queued question is a separate clone with its own
            // list, so the entry removed is the one just picked.
            questionsToAppear.Remove(newQuestion);
            currentQuestion.Init(newQuestion);
        }
        public void GainPoints(string answer,float points)
        {
            // The same handler can receive correct or bad points; it adds whatever value it is
            // given.
            pointsGained += points;
            onPointsGained?.Invoke(points);
        }
        public void TriggerEndQuiz() 
        {
            // Ends at once with the points gained so far, whatever is still queued.
            onEndedQuiz?.Invoke(this, maxPoints, minimumPoints, pointsGained);

        }
    }
}
