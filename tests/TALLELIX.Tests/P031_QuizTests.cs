/*
 * Tests the quiz flow: a manager picks a quiz from a linear database, and a controller steps
 * through its questions, updating a question-number slider. A UI manager shows the three-answer
 * layout and colours answer feedback for a set time. The constructor wires the question's answer
 * events to both the controller's points and the UI feedback. When feedback ends, the question
 * stops responding and the feedbacks counter advances. The controller's end event hands the total
 * to the manager, which compares it with 15 to pick win or lose. A last test covers adding,
 * editing and deleting in the id-keyed SO_GridQuiz.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.GameplaySystems.QuizSystem;
using TALLELIX.UIModule.SliderSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P031_QuizTests : EngineTest
    {
        readonly Mn_QuizManager manager;
        readonly Mn_QuizController controller;
        readonly Mn_Question question;
        readonly Mn_SliderController slider;
        readonly Mn_Answer[] buttons = new Mn_Answer[3];
        readonly SO_LinearQuiz database;
        readonly List<string> results = new List<string>();
        readonly List<float> points = new List<float>();
        /// <summary>
        /// ended stays NaN until onEndedQuiz reports the gained total.
        /// </summary>
        float ended = float.NaN;
        /// <summary>
        /// feedbacks counts finished feedback periods, so Click can wait for its own answer to be
        /// fully handled.
        /// </summary>
        int feedbacks;

        /// <summary>
        /// A correct answer is worth 10 points and a wrong one -5, and pos is the slot of the
        /// correct answer among the shown answers.
        /// </summary>
        static S_Question Question(string q, string correct, int pos, params string[] wrong) => new S_Question
        {
            question = q, correctAnswer = correct, correctAnswerPos = pos, wrongAnswers = wrong.ToList(),
            pointsForCorrectAnswer = 10, pointsForBadlyAnswer = -5
        };

        // The scene: a three-answer layout, the question, the controller with its number slider, the UI manager and the
        // manager, wired as the Inspector wires them; quiz "a" has two questions, quiz "b" three.
        public P031_QuizTests()
        {
            database = ScriptableObject.CreateInstance<SO_LinearQuiz>();
            database.AddElement("a", new S_Quiz { questions = new List<S_Question> {
                Question("Capital of Italy?", "Rome", 1, "Paris", "Berlin"), Question("Capital of Spain?", "Madrid", 0, "Lisbon", "Oslo") } });
            database.AddElement("b", new S_Quiz { questions = new List<S_Question> {
                Question("2+2?", "4", 2, "3", "5"), Question("3*3?", "9", 0, "6", "12"), Question("10/2?", "5", 1, "2", "8") }, randomPositions = true });

            var layout = new GameObject("layout3");
            // The layout is kept inactive while the buttons are added under it.
            layout.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                buttons[i] = Host.Add<Mn_Answer>("answer" + i, layout.transform);
                buttons[i].Set("feedbackImage", buttons[i].gameObject.AddComponent<Image>()).gameObject.SetActive(true);
            }
            question = Host.Add<Mn_Question>();
            slider = Host.Add<Mn_SliderController>().Set("instantSetMode", true);
            controller = Host.Add<Mn_QuizController>().Set("currentQuestion", question).Set("questionNumberSlider", slider);
            // With useCustomCount left off, these limits of 1 are not applied, and quiz "a" runs
            // both of its questions.
            controller.minQuestions = controller.maxQuestions = 1;
            var ui = Host.Add<Mn_QuizUiManager>().Set("quizController", controller).Set("currentQuestion", question)
                .Set("UIs", new S_Dictionary<int, GameObject> { list = new List<BiType<int, GameObject>> { new BiType<int, GameObject>(3, layout) } })
                .Set("feedbackTime", 0.1f).Set("correctlyRespondedColor", Color.green).Set("badlyRespondedColor", Color.red);
            manager = Host.Add<Mn_QuizManager>().Set("linearQuizDatabase", database).Set("quizController", controller).Set("minimumPointsForWin", 15f);

            // Right and wrong answers both go to GainPoints, so a wrong answer adds -5.
            question.onAnsweredCorrectly.AddListener(controller.GainPoints);
            question.onAnsweredCorrectly.AddListener(ui.HandleAnsweredCorrectly);
            question.onAnsweredBadly.AddListener(controller.GainPoints);
            question.onAnsweredBadly.AddListener(ui.HandleAnsweredBadly);
            ui.onEndAnswerFeedback.AddListener(question.StopResponding);
            ui.onEndAnswerFeedback.AddListener(() => feedbacks++);
            controller.onEndedQuiz.AddListener(manager.EndQuiz);
            controller.onEndedQuiz.AddListener((c, max, min, gained) => ended = gained);
            controller.onPointsGained.AddListener(points.Add);
            manager.onWin.AddListener(() => results.Add("win"));
            manager.onLose.AddListener(() => results.Add("lose"));
            foreach (var c in new Component[] { question, slider, controller, ui, manager }) c.gameObject.SetActive(true);
        }

        string[] Shown() => buttons.Select(b => b.GetAnswerString()).ToArray();

        void Click(string answer)
        {
            // Step lets a pending question appear first, then the click is made and the wait lasts
            // until the feedback count rises, up to 200.
            int before = feedbacks;
            EngineLoop.Step();
            buttons.Single(b => b.GetAnswerString() == answer).OnClick();
            EngineLoop.RunUntil(() => feedbacks > before, 200);
        }

        [Fact]
        public void FirstQuiz_AnsweredRight_EndsInAWin_WithAllItsQuestions()
        {
            manager.StartWithFirstQuiz();
            // correctAnswerPos 1 places Rome in the middle slot, between the two wrong answers.
            Assert.Equal(new[] { "Paris", "Rome", "Berlin" }, Shown());
            Assert.Equal(2f, slider.maxValue);
            EngineLoop.Step();
            buttons[1].OnClick();
            // A second click during feedback is ignored, which is why only one 10 appears for this
            // question in points.
            buttons[0].OnClick();
            Assert.Equal(Color.green, buttons[1].Get<Image>("feedbackImage").color);
            EngineLoop.RunUntil(() => Shown()[0] == "Madrid", 200);
            // The next question resets the feedback colour to white.
            Assert.Equal(Color.white, buttons[1].Get<Image>("feedbackImage").color);
            Assert.Equal(2f, slider.currentValue);

            Click("Madrid");
            Assert.Equal(new[] { 10f, 10f }, points);
            // 10 + 10 = 20 reaches the minimum of 15, so the quiz is a win.
            Assert.Equal((20f, "win"), (ended, results.Single()));
        }

        [Fact]
        public void ASecondQuiz_KeepsNothingOfAnUnfinishedFirst_AndWrongAnswersLose()
        {
            // Seeding Random fixes which quiz StartWithRandomQuiz picks.
            Random.InitState(3);
            manager.StartWithRandomQuiz();
            Click(question.GetInfo().correctAnswer);
            // Ending early after one correct answer leaves 10, below 15, so the result is a loss.
            controller.TriggerEndQuiz();
            Assert.Equal((10f, "lose"), (ended, results.Single()));

            // useCustomCount makes the limits apply, so quiz "b" runs 2 of its 3 questions,
            // matching the slider's maximum of 2.
            controller.useCustomCount = true;
            controller.minQuestions = controller.maxQuestions = 2;
            manager.StartWithIDQuiz("b");
            Assert.Equal(2f, slider.maxValue);
            Click(Shown().First(a => a != question.GetInfo().correctAnswer));
            Click(Shown().First(a => a != question.GetInfo().correctAnswer));
            Assert.Equal(new[] { 10f, -5f, -5f }, points);
            // The second quiz ends on -5 + -5 = -10, so nothing of the first quiz's 10 carries
            // over.
            Assert.Equal((-10f, "lose"), (ended, results[1]));
        }

        [Fact]
        public void GridQuizAsset_KeepsQuestionsById()
        {
            var grid = ScriptableObject.CreateInstance<SO_GridQuiz>();
            grid.AddElement("q1", Question("2+2?", "4", 0, "3"));
            grid.AddElement("q2", Question("3+3?", "6", 1, "5"));
            grid.ModifyElement("q1", Question("2+3?", "5", 0, "4"));
            grid.DeleteElement("q2");

            // ModifyElement replaced q1's question, and GetElement returns a found flag with the
            // element.
            Assert.Equal("5", grid.GetElement("q1").Item2.GetInfo().correctAnswer);
            Assert.False(grid.GetElement("q2").Item1);
            // After q2 is deleted, q1 is the only element left for the random pick.
            Assert.Equal("q1", grid.GetRandomElement().Getid());
        }
    }
}
