/*
 * Runs one avatar contestant in trial mode: it gives the contestant a random personality of six
 * values that are each -1 or 1, asks unanswered questions in random order, reads an X, A or B
 * answer and reacts with a voice clip and a talking face. AskQuestion must run first, because it
 * stores the UI group and pause menu, picks currentQuestionIndex and pushes questionScreen, and
 * both screen handlers read that index. The input handler scores the choice through
 * Question.AnswerQuestion, updates the counters, pops the screen, resets questionInputTimer and
 * drops the question from the pool. Each frame OnUpdate keeps a random gesture on the Shared layer
 * and mixes that gesture's face with a flapping mouth while the answer clip plays.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

using DNA.AvatarLoveConnection;
using DNA.Avatars;
using DNA.Drawing.Animation;
using DNA.Drawing.UI;
using DNA.Input;
using DNA.Timers;
using DNA.Audio;
using DNA.Drawing;

namespace DNA.AvatarLoveConnection
{
    public class TrialModeContestant : Avatar
    {
        /// <summary>
        /// Within this class only QuestionAsked and QuestionAnswered are ever assigned; the other
        /// states are left to whatever reads the public currentState.
        /// </summary>
        public enum TrialState
        {
            Intro,
            Beginning,
            QuestionAsked,
            QuestionAnswered,
            GameOver
        }

        #region Fields
        /// <summary>
        /// Starts as Intro, the enum's zero value. AskQuestion moves it to QuestionAsked, and an
        /// answer, or an empty question pool, moves it to QuestionAnswered.
        /// </summary>
        public TrialState currentState;
        /// <summary>
        /// Captured on every AskQuestion call together with the large font.
        /// </summary>
        private SpriteBatch SpriteBatch;
        private SpriteFont _largeFont;
        
        /// <summary>
        /// Four talking faces. Index 0 is the neutral rest face that OnUpdate returns to when
        /// nothing is said, and all four are picked at random while a clip plays.
        /// </summary>
        private AvatarExpression[] mouthLevels = new AvatarExpression[4];
        /// <summary>
        /// Paces the mouth flaps. It starts at 0.1 s, and after each expiry OnUpdate rerolls its
        /// length to somewhere between 0.05 and 0.15 s.
        /// </summary>
        private OneShotTimer mouthTimer = new OneShotTimer(TimeSpan.FromSeconds(.1));
        /// <summary>
        /// Parallel with inGameExpressions and indexed by animIndex. Entries whose mouth is
        /// PhoneticFv mark gestures that leave the face to the talking logic.
        /// </summary>
        private string[] inGameAnimations = new string[8];
        private AvatarExpression[] inGameExpressions = new AvatarExpression[8];
        /// <summary>
        /// One generator is shared by the personality seed, the question pick, the gesture pick and
        /// the mouth flaps.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// The pool of unasked questions. An answered question is removed, so each one is asked at
        /// most once per contestant, and the pool shrinks until AskQuestion finds it empty.
        /// </summary>
        private List<Question> Questions = new List<Question>();
        private int currentQuestionIndex = 0;
        /// <summary>
        /// The two values a personality slot can take. rand.Next(0,2) yields 0 or 1, which selects
        /// -1 or 1 here.
        /// </summary>
        private int[] choices = {-1,1};
        /// <summary>
        /// Six slots filled once in the constructor and passed into every AnswerQuestion call. Each
        /// answer row in the questions also holds six numbers.
        /// </summary>
        private int[] PersonalityValues = new int[6];
        /// <summary>
        /// Only positive scores count here and only negative ones count in IncorrectQuestions, so a
        /// neutral score of 0 changes neither counter.
        /// </summary>
        public int CorrectQuestions = 0;
        public int IncorrectQuestions = 0;

        /// <summary>
        /// A single screen is reused for every question: AskQuestion pushes it and the input
        /// handler pops it once an answer lands.
        /// </summary>
        public Screen questionScreen = new Screen(true, true);
        /// <summary>
        /// OnUpdate advances it each frame and the input handler resets it after each answer, so it
        /// measures time since the last answer.
        /// </summary>
        public OneShotTimer questionInputTimer = new OneShotTimer(TimeSpan.FromSeconds(2));
        private ScreenGroup _uiGroup;
        private MenuScreen _pauseMenu;
        public Cue soundPlaying;
        /// <summary>
        /// Each flag true means the button counts as held. A press becomes an answer only after the
        /// button has been seen released, which clears the flag. Starting true keeps a button that
        /// is already down from answering at once.
        /// </summary>
        private bool xdown = true;
        private bool adown = true;
        private bool bdown = true;
        /// <summary>
        /// The last score from AnswerQuestion. It is set back to -1 at the start of each input
        /// pass, so it only holds a real score on the pass that took an answer.
        /// </summary>
        public int answer = -1;

        /// <summary>
        /// Prefix of the response cue names, for example "Female" plus "Positive" gives the cue
        /// "FemalePositive".
        /// </summary>
        public string bodyType;
        /// <summary>
        /// Set by the three response methods and cleared by OnUpdate once the clip stops playing.
        /// </summary>
        bool IsTalking = false;
        /// <summary>
        /// Set when the current gesture has just applied its own face. The next mouth flap then
        /// swaps only the mouth and keeps the gesture's eyes and brows. Each use clears it.
        /// </summary>
        private bool onlyMouth = false;

        /// <summary>
        /// Index into inGameAnimations and inGameExpressions for the animation playing on the
        /// Shared layer.
        /// </summary>
        private int animIndex = 0;
        #endregion
        /// <summary>
        /// Fills the expression tables, picks the voice by body type, builds the question pool,
        /// rolls the personality, hooks the screen events and starts the sitting pose.
        /// </summary>
        public TrialModeContestant(AvatarDescription description)
            :base(description)
        {
            // AvatarExpression is a struct, so each array element already exists and its fields
            // can be assigned in place without creating an object first.
            mouthLevels[0].Mouth = AvatarMouth.Neutral;
            mouthLevels[0].LeftEye = AvatarEye.Neutral;
            mouthLevels[0].RightEye = AvatarEye.Neutral;
            
            mouthLevels[1].Mouth = AvatarMouth.PhoneticDth;
            mouthLevels[1].LeftEye = AvatarEye.Neutral;
            mouthLevels[1].RightEye = AvatarEye.Neutral;
            
            mouthLevels[2].Mouth = AvatarMouth.PhoneticAi;
            mouthLevels[2].LeftEye = AvatarEye.Neutral;
            mouthLevels[2].RightEye = AvatarEye.Neutral;
            
            mouthLevels[3].Mouth = AvatarMouth.Surprised;
            mouthLevels[3].LeftEye = AvatarEye.Squint;
            mouthLevels[3].RightEye = AvatarEye.Squint;

            #region InGameAnimations
            // Gestures 0, 3, 4, 6 and 7 carry a full face that OnUpdate applies each frame.
            // Gestures 1, 2 and 5 set only a PhoneticFv mouth, and OnUpdate reads that mouth as
            // "leave the face alone".
            inGameAnimations[0] = "Wave";
            inGameExpressions[0].Mouth = AvatarMouth.Happy;
            inGameExpressions[0].LeftEye = AvatarEye.Happy;
            inGameExpressions[0].RightEye = AvatarEye.Happy;
            
            inGameAnimations[1] = "IdleLookAround";
            inGameExpressions[1].Mouth = AvatarMouth.PhoneticFv;
            
            inGameAnimations[2] = "IdleShiftWeight";
            inGameExpressions[2].Mouth = AvatarMouth.PhoneticFv;
            
            inGameAnimations[3] = "Clap";
            inGameExpressions[3].Mouth = AvatarMouth.Happy;
            inGameExpressions[3].LeftEye = AvatarEye.Happy;
            inGameExpressions[3].RightEye = AvatarEye.Happy;
            
            inGameAnimations[4] = "Confused";
            inGameExpressions[4].Mouth = AvatarMouth.Confused;
            inGameExpressions[4].LeftEye = AvatarEye.Confused;
            inGameExpressions[4].RightEye = AvatarEye.Confused;
            inGameExpressions[4].LeftEyebrow = AvatarEyebrow.Confused;
            inGameExpressions[4].RightEyebrow = AvatarEyebrow.Confused;
            
            inGameAnimations[5] = "IdleCheckHand";
            inGameExpressions[5].Mouth = AvatarMouth.PhoneticFv;
            
            inGameAnimations[6] = "Laugh";
            inGameExpressions[6].Mouth = AvatarMouth.Laughing;
            inGameExpressions[6].LeftEye = AvatarEye.Laughing;
            inGameExpressions[6].RightEye = AvatarEye.Laughing;
            inGameExpressions[6].LeftEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[6].RightEyebrow = AvatarEyebrow.Raised;
            
            inGameAnimations[7] = "Surprised";
            inGameExpressions[7].Mouth = AvatarMouth.Surprised;
            inGameExpressions[7].LeftEye = AvatarEye.Surprised;
            inGameExpressions[7].RightEye = AvatarEye.Surprised;
            inGameExpressions[7].LeftEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[7].RightEyebrow = AvatarEyebrow.Raised;
            #endregion

            // Any body type other than Female gets the Male voice.
            if (Description.BodyType == AvatarBodyType.Female)
            {
                bodyType = "Female";
            }
            else
            {
                bodyType = "Male";
            }

            #region Questions
            //ARTS
            Questions.Add(new Question("What is your favorite color?", new string[] { " Black", " Red", " Rainbow" },
                                         new int[][] {new int[]{-1, 0, -1, 1, 1, -1},
                                                      new int[]{1, 1, 1, 1, 1, 0},
                                                      new int[]{1, -1, 1, -1, -1, 1}}
                                        )
                         );

            //TRAVEL
            Questions.Add(new Question("If you could travel anywhere, where would it be?", new string[] { " Hawaii", " Europe", " Stay Home"},
                                        new int[][] {new int[]{1, -1, 1, 1, 1, 1},
                                                     new int[]{1, 1, 1, 1, 0, 0},
                                                     new int[]{-1, 0, -1, -1, -1, 0}}
                                       )
                         );
            //WEATHER
            Questions.Add(new Question("What is your favorite type of weather?", new string[] { " Snowy", " Rainy", " Sunny" },
                                        new int[][] { new int[] { 0, 0, 1, 1, 1, 0 },
                                                      new int[] { -1, 1, -1, 0, -1, -1 },
                                                      new int[] { 1, 0, 1, 1, 1, 1 } }
                                       )
                         );
            //SURVIVAL
            Questions.Add(new Question("What would you want with you on a deserted island?", new string[] { " My favorite book", " Supermodel", " Boat" },
                                        new int[][] {new int[]{-1, 1, -1, -1, -1, 1},
                                                     new int[]{1, -1, 1, 0, 1, -1},
                                                     new int[]{1, 1, -1, -1, 0, 0}}
                                       )
                         );
            //FOOD
            Questions.Add(new Question("What is your favorite food?", new string[] { " Pizza", " Ice Cream", " Bugs"},
                                        new int[][] {new int[]{1, -1, 1, 0, 1, 0},
                                                     new int[]{1, 0, 1, 0, 1, 1},
                                                     new int[]{-1, -1, -1, 1, -1, -1}}
                                       )
                         );
            //CARS
            Questions.Add(new Question("If you could have one ride, what would it be?", new string[] { " Flashy Sports Car", " A big truck", " A scooter or bike" },
                                        new int[][] {new int[]{1, -1, 1, 1, 1, -1},
                                                     new int[]{0, -1, 1, 1, 1, 0},
                                                     new int[]{-1, 1, -1, -1, -1, 1}}
                                       )
                         );
            //MUSIC
            Questions.Add(new Question("What is your favorite music?", new string[] { " Rock", " Pop", " Books on Tape"},
                                        new int[][] {new int[]{-1, 0, 1, 1, 0, -1},
                                                     new int[]{1, -1, 1, -1, 1, 1},
                                                     new int[]{-1, 1, -1, -1, -1, 1}}
                                       )
                         );
            //ANIMAL
            Questions.Add(new Question("What is your favorite animal?", new string[] { " Dog", " Unicorn", " Vampire bat"},
                                        new int[][] {new int[]{1, 1, 1, -1, 1, 0},
                                                     new int[]{1, -1, 1, -1, -1, 1},
                                                     new int[]{-1, 1, -1, 1, -1, -1}}
                                       )
                         );
            //HAIR
            Questions.Add(new Question("What hair color do you prefer?", new string[] { " Blondes", " Brunettes", " Bald" },
                                        new int[][] {new int[]{1, -1, 1, 0, 1, 1},
                                                     new int[]{1, 1, 0, 1, 0, 1},
                                                     new int[]{-1, 0, 0, 1, 0, -1}}
                                       )
                         );
            //JOB
            Questions.Add(new Question("What profession do you wish you had?", new string[] { " A doctor", " A police officer", " A Wizard"},
                                        new int[][] {new int[]{1, 1, -1, -1, -1, 1},
                                                     new int[]{1, 0, -1, 1, 1, 1},
                                                     new int[]{-1, 1, 1, -1, -1, -1}}
                                       )
                         );
            //DATE
            Questions.Add(new Question("What would be your dream date?", new string[] { " Dinner and a movie", " Walking along the beach", " Gambling in Vegas" },
                                        new int[][] {new int[]{-1, 1, -1, -1, -1, 1},
                                                    new int[]{0, 1, 0, 0, 0, 1},
                                                    new int[]{1, -1, 1, 1, 1, -1}}
                                       )
                         );
            //MONEY
            Questions.Add(new Question("What would you do with a million dollars?", new string[] { " Spend it on new things", " Save and invest", " Give it all away" },
                                        new int[][] {new int[]{1, -1, 1, 1, -1, -1},
                                                     new int[]{-1, 1, -1, 0, 0, 0},
                                                     new int[]{0, -1, -1, 0, -1, 1}}
                                       )
                         );
            //SCHOOL
            Questions.Add(new Question("What is your favorite subject in school?", new string[] { " Math", " Gym", " Art" },
                                        new int[][] {new int[]{-1, 1, -1, -1, -1, 0},
                                                     new int[]{1, -1, 1, 1, 1, 0},
                                                     new int[]{1, 0, 1, 0, 0, 1}}
                                       )
                         );
            //ROLLER SKATES
            Questions.Add(new Question("Would you rather roller blade, skateboard, or walk?", new string[] { " Roller Blade", " Skateboard", " Walk" },
                                        new int[][] {new int[]{0, -1, 1, 1, -1, 1},
                                                     new int[]{1, -1, 1, 1, 1, -1},
                                                     new int[]{0, 1, -1, -1, 0, 1}}
                                       )
                         );
            //MOVIES
            Questions.Add(new Question("What is your favorite type of movie?", new string[] { " Comedy", " Horror", " Documentary" },
                                        new int[][] {new int[]{1, -1, 1, 0, 1, 1},
                                                     new int[]{-1, 0, 0, 1, 1, -1},
                                                     new int[]{-1, 1, -1, 0, -1, 1}}
                                       )
                         );

            //SPORTS
            Questions.Add(new Question("What is your favorite sport?", new string[] { " Football", " Golf", " Bowling" },
                                        new int[][] {new int[]{1, -1, 1, 1, 1, -1},
                                                     new int[]{-1, 1, -1, 0, 1, 0},
                                                     new int[]{0, 1, 1, -1, -1, 1}}
                                       )
                         );
            //HOBBY
            Questions.Add(new Question("What is your favorite hobby?", new string[] { " Skiing/Snowboarding", " Dancing", " Reading" },
                                        new int[][] {new int[]{1, -1, 1, 1, 1, 0},
                                                     new int[]{1, -1, 1, -1, 1, 0},
                                                     new int[]{-1, 1, -1, -1, -1, 0}}
                                       )
                         );
            //SOCKS
            Questions.Add(new Question("What color of socks are you wearing?", new string[] { " White", " Dress Socks", " No Socks" },
                                        new int[][] {new int[]{0, 1, 0, 1, 0, 1},
                                                     new int[]{1, 1, -1, -1, 1, 0},
                                                     new int[]{-1, -1, 1, 1, 0, -1}}
                                       )
                         );
            //DRINK
            Questions.Add(new Question("What is your favorite drink?", new string[] { " Water", " Soda/Pop", " Smoothie"},
                                        new int[][] {new int[]{-1, 1, -1, 1, -1, 1},
                                                     new int[]{0, -1, 1, -1, 1, -1},
                                                     new int[]{1, 0, 0, 1, 1, 0}}
                                       )
                         );
            //AREA
            Questions.Add(new Question("Where would you like to live?", new string[] { " A house in the suburbs", " A condo in the city", " A tent in the wilderness" },
                                        new int[][] {new int[]{-1, 0, -1, -1, -1, 1},
                                                     new int[]{1, 1, 1, -1, 1, -1},
                                                     new int[]{-1, 1, -1, 1, -1, -1}}
                                       )
                         );
            // Each question holds its text, three answer labels and three rows of six numbers, one
            // row per label in label order. Label i is the one the input handler scores with
            // AnswerQuestion(i), and X, A and B pass 0, 1 and 2.
            Questions.Add(new Question("What type of fight would you like to be in?", new string[] { " Snowball fight", " Paintball fight", " Laser War" },
                                        new int[][] {new int[]{0, 1, 1, 0, 1, 1},
                                                     new int[]{1, -1, 1, 1, 0, -1},
                                                     new int[]{-1, 1, -1, 1, -1, -1}}
                                       )
                         );
            //SUPER POWER
            Questions.Add(new Question("If you could have a super power what would it be?", new string[] { " Ability to fly", " X-ray vision", " Superhuman Intelligence" },
                                        new int[][] {new int[]{1, 0, 1, 1, 0, 0},
                                                     new int[]{0, -1, 0, 1, 1, -1},
                                                     new int[]{-1, 1, -1, 0, -1, 1}}
                                       )
                         );
            //DOGS
            Questions.Add(new Question("What is your favorite breed of dog?", new string[] { " Poodle", " Wolf", " Miniature Pinscher"},
                                        new int[][] {new int[]{1, -1, 0, -1, -1, 1},
                                                     new int[]{-1, -1, -1, 1, 1, -1},
                                                     new int[]{1, 1, 1, 1, 0, 0}}
                                       )
                         );
            // The row a player picks, together with the contestant's personality, decides the sign
            // of the score, and that sign selects the neutral, good or bad response.
            Questions.Add(new Question("What do you want on a first date?", new string[] { " A kiss", " A handshake", " A present"},
                                        new int[][] {new int[]{1, -1, 0, 1, 1, -1},
                                                     new int[]{-1, 0, -1, -1, -1, 1},
                                                     new int[]{0, 1, 1, 1, -1, 0}}
                                       )
                         );
            Questions.Add(new Question("What would you do if your date was late?", new string[] { " Nothing", " Leave", " Cause a big scene"},
                                        new int[][] {new int[]{-1, 1, -1, -1, -1, 1},
                                                     new int[]{1, 1, 1, 1, 0, 0},
                                                     new int[]{0, -1, -1, 0, 1, -1}}
                                       )
                         );
            Questions.Add(new Question("What would be your favorite present?", new string[] { " Chocolate", " A science kit", " Money"},
                                        new int[][] {new int[]{1, -1, 1, -1, 1, 1},
                                                     new int[]{-1, 1, -1, 1, -1, 0},
                                                     new int[]{0, 0, 1, 0, 0, -1}}
                                       )
                         );
            Questions.Add(new Question("What is most important to you about a person?", new string[] { " Looks", " Money", " Loyalty" },
                                        new int[][] {new int[]{0, -1, -1, 0, 1, -1},
                                                     new int[]{-1, 0, 1, -1, 1, -1},
                                                     new int[]{1, 1, 0, 1, -1, 1}}
                                       )
                         );
            Questions.Add(new Question("What do you do when you like a person?", new string[] { " Ask the person out", " Wait to be asked out", " Play hard to get"},
                                        new int[][] {new int[]{-1, 1, -1, -1, -1, 0},
                                                     new int[]{1, -1, 1, 1, 1, -1},
                                                     new int[]{0, 0, 0, 1, -1, 1}}
                                       )
                         );

            // This is the last of 29 entries, so a contestant can be asked 29 times before
            // AskQuestion finds the pool empty.
            Questions.Add(new Question("What is the first thing you notice about someone?", new string[] { " Eyes", " Car", " Shoes" },
                                        new int[][] { new int[] { 1, 1, 0, -1, -1, 0 }, 
                                                      new int[] { 0 , -1, 1, 0, 1, -1}, 
                                                      new int[] { -1, 0, -1, 1, 0, 1 } }
                                       )
                         );
            #endregion
            // Every slot gets -1 or 1 with even odds, and a slot never gets 0. For example, a draw
            // of 1 from rand.Next(0,2) gives choices[1] = 1.
            for (int i = 0; i < PersonalityValues.Length; i++)
            {
                PersonalityValues[i] = choices[rand.Next(0,2)];
            }

            // The handlers are attached once here. Because the same screen object is pushed again
            // for each question, they fire for every later question too.
            questionScreen.BeforeDraw += new EventHandler<DrawEventArgs>(questionScreen_BeforeDraw);
            questionScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(questionScreen_ProcessingPlayerInput);

            // The All layer holds the sitting pose; AnimateCharacter uses the Shared layer for idle
            // gestures on top of it.
            Animations.Play("Sitting", (int)AnimLayers.All);
        }

        

        /// <summary>
        /// Receives controller input while questionScreen is active, and turns the first newly
        /// pressed face button into a scored answer.
        /// </summary>
        private void questionScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            bool isAnswered = false;
            // Cleared on every pass, so a pass without a new press leaves answer at -1 instead of
            // the previous score.
            answer = -1;
            if (e.Controller.CurrentState.Buttons.Start == ButtonState.Pressed)
            {
                // Opening the pause menu re-arms all three flags, so a face button still down when
                // the menu closes must be released before it can answer.
                _uiGroup.PushScreen(_pauseMenu);
                xdown = true;
                adown = true;
                bdown = true;
            }

            //only detects the button press once and sets a flag to see if button has been released
            if (e.Controller.CurrentState.Buttons.X == ButtonState.Pressed && xdown == false)
            {
                // The else-if chain accepts at most one answer per pass. If X, A and B are all
                // newly pressed, X wins.
                xdown = true;
                answer = Questions[currentQuestionIndex].AnswerQuestion(0, PersonalityValues);
                isAnswered = true;
            }
            else
                if (e.Controller.CurrentState.Buttons.A == ButtonState.Pressed && adown == false)
                {
                    adown = true;
                    answer = Questions[currentQuestionIndex].AnswerQuestion(1, PersonalityValues);
                    isAnswered = true;
                }
                else
                    if (e.Controller.CurrentState.Buttons.B == ButtonState.Pressed && bdown == false)
                    {
                        bdown = true;
                        answer = Questions[currentQuestionIndex].AnswerQuestion(2, PersonalityValues);
                        isAnswered = true;
                    }
            // Released flags also clear in X, A, B order with at most one per pass. Clearing the
            // flag is what lets the next press of that button count as a new answer.
            if (e.Controller.CurrentState.Buttons.X == ButtonState.Released && xdown == true)
            {
                xdown = false;
            }
            else
                if (e.Controller.CurrentState.Buttons.A == ButtonState.Released && adown == true)
                {
                    adown = false;
                }
                else
                    if (e.Controller.CurrentState.Buttons.B == ButtonState.Released && bdown == true)
                    {
                        bdown = false;
                    }

            //input received, stop listening
            if (isAnswered)
            {
                // Sets the state to QuestionAnswered before the response starts, so anything
                // polling currentState sees the answer on the same frame.
                SoundManager.Instance.PlayInstance("Click");
                this.currentState = TrialState.QuestionAnswered;
                StopSound();
                // Only the sign of the score matters. For example, 0 plays the neutral clip, 2
                // plays the positive clip and adds to CorrectQuestions, and -1 plays the negative
                // clip and adds to IncorrectQuestions.
                if(answer == 0)
                {
                    NeutralAnswerResponse();
                }
                else if(answer > 0)
                {
                    GoodAnswerResponse();
                    ++CorrectQuestions;
                }
                else
                {
                    BadAnswerResponse();
                    ++IncorrectQuestions;
                }
                // Popping the screen stops this handler from seeing input until AskQuestion pushes
                // it again.
                questionScreen.PopMe();
                questionInputTimer.Reset();
                // The question is removed last because the earlier steps and the screen's
                // BeforeDraw handler index Questions with currentQuestionIndex. After removal that
                // index may point to another question or past the end until AskQuestion picks a
                // new one.
                Questions.RemoveAt(currentQuestionIndex);
            }
        }

        /// <summary>
        /// Hands drawing to the question currently picked, so the visible text always matches the
        /// question the input handler scores.
        /// </summary>
        private void questionScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            Questions[currentQuestionIndex].questionScreen_BeforeDraw(e);
        }

        /// <summary>
        /// Sets up the next question, or settles the round at once when none are left. The first
        /// font goes only to the question, while the large font is kept on this object.
        /// </summary>
        public void AskQuestion(ScreenGroup uiGroup, MenuScreen pauseMenu, SpriteBatch spriteBatch, SpriteFont font, SpriteFont largefont)
        {
            this.SpriteBatch = spriteBatch;
            this._largeFont = largefont;

            //if there are questions left
            if (Questions.Count > 0)
            {
                //randomly selects a question
                currentState = TrialState.QuestionAsked;
                // rand.Next(0, Count) returns 0 through Count - 1. With 29 questions left, any
                // index from 0 to 28 can come up.
                currentQuestionIndex = rand.Next(0, Questions.Count);
                Questions[currentQuestionIndex].AskQuestion(spriteBatch, font, largefont);
                _uiGroup = uiGroup;
                _pauseMenu = pauseMenu;
                // Re-arms all three buttons so the press that led to this call cannot answer the
                // new question.
                xdown = true;
                adown = true;
                bdown = true;
                // The screen is pushed after the index, group and menu are stored, because its
                // handlers read all three.
                uiGroup.PushScreen(questionScreen);

            }
            else
            {
                // An empty pool pushes no screen: it sets IncorrectQuestions to 5 and marks the
                // round answered right away.
                IncorrectQuestions = 5;
                currentState = TrialState.QuestionAnswered;
            }
        }

        /// <summary>
        /// Stops any clip still running, starts the cue for this body type, and keeps the Cue so
        /// OnUpdate can tell when the talking should end.
        /// </summary>
        public void GoodAnswerResponse()
        {
            StopSound();

            //play answer sound (should have a different voice per body type)
            soundPlaying = SoundManager.Instance.PlayInstance(bodyType+"Positive");
            //set flag for animation to talk
            IsTalking = true;
        }

        /// <summary>
        /// Same flow as the positive response, but with the Negative cue.
        /// </summary>
        public void BadAnswerResponse()
        {
            StopSound();

            //play answer sound (should have a different voice per body type)
            soundPlaying = SoundManager.Instance.PlayInstance(bodyType + "Negative");
            //set flag for animation to talk
            IsTalking = true;
        }
        /// <summary>
        /// Same flow as the positive response, but with the Neutral cue, which the input handler
        /// plays for a score of 0.
        /// </summary>
        public void NeutralAnswerResponse()
        {
            StopSound();

            //play answer sound (should have a different voice per body type)
            soundPlaying = SoundManager.Instance.PlayInstance(bodyType + "Neutral");
            //set flag for animation to talk
            IsTalking = true;
        }

        /// <summary>
        /// The null check covers calls made before any clip has played. A clip that has already
        /// finished is left alone.
        /// </summary>
        public void StopSound()
        {
            if (soundPlaying != null && soundPlaying.IsPlaying)
            {
                soundPlaying.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Per-frame order: advance the timer, end talking if the clip stopped, keep a gesture
        /// going, apply the gesture's face, flap the mouth, and run the base update last so this
        /// frame's expression is used.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            questionInputTimer.Update(gameTime.ElapsedGameTime);
            
            // IsTalking only becomes true right after soundPlaying is assigned, and the check
            // relies on that to reach IsPlaying.
            if (IsTalking && !soundPlaying.IsPlaying)
            {
                IsTalking = false;
            }
            AnimateCharacter();
            
            // Gestures with a PhoneticFv mouth skip this block. Every other gesture reapplies its
            // face each frame. While talking, the current mouth is copied in so the gesture does
            // not undo the last flap.
            if (inGameExpressions[animIndex].Mouth != AvatarMouth.PhoneticFv)
            {
                if (IsTalking)
                {
                    AvatarExpression a = inGameExpressions[animIndex];
                    a.Mouth = this.Expression.Mouth;
                    this.Expression = a;
                }
                else
                    this.Expression = inGameExpressions[animIndex];
                // Tells the flap below, or the idle branch, that the gesture's eyes and brows were
                // just applied and should be kept.
                onlyMouth = true;
            }

            if (IsTalking)
            {
                // The mouth timer runs only while talking, so each clip starts from wherever the
                // timer stopped last time.
                mouthTimer.Update(gameTime.ElapsedGameTime);
                if (mouthTimer.Expired)
                {
                    mouthTimer.Reset();
                    // NextDouble lies in [0, 1), so the next flap lasts 0.05 to 0.15 s. For
                    // example, 0.4 gives 0.4 * 0.1 + 0.05 = 0.09 s.
                    mouthTimer.MaxTime = TimeSpan.FromSeconds(rand.NextDouble() * .1 + .05);
                    // After a gesture face was applied, only the mouth changes. Otherwise a whole
                    // mouth level is applied, which can set neutral or squinting eyes as well.
                    if (onlyMouth)
                    {
                        AvatarExpression a = this.Expression;
                        a.Mouth = mouthLevels[rand.Next(mouthLevels.Length)].Mouth;
                        this.Expression = a;
                        onlyMouth = false;
                    }
                    else
                        this.Expression = mouthLevels[rand.Next(mouthLevels.Length)];
                }
            }
            else
                if (onlyMouth)
                {
                    // The face a gesture set this frame stays, and only the flag is cleared so the
                    // next frame decides again.
                    onlyMouth = false;
                }
                else
                    this.Expression = mouthLevels[0];

            // Runs after every expression change so the base update sees this frame's face.
            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Starts a new random gesture on the Shared layer when none is playing or the last one
        /// has finished.
        /// </summary>
        private void AnimateCharacter()
        {
            if (Animations[(int)AnimLayers.Shared] == null || Animations[(int)AnimLayers.Shared].Finished)
            {
                // All eight gestures are equally likely, and the same one can repeat. animIndex
                // changes only here, so OnUpdate's face lookup always follows the gesture that is
                // playing.
                animIndex = rand.Next(inGameAnimations.Length);
                AnimationPlayer player = Animations.Play(inGameAnimations[animIndex], (int)AnimLayers.Shared);
                // Set on each new player, since every Play call returns a fresh AnimationPlayer
                // for the Shared layer.
                player.PingPong = true;
            }
        }
    }
}
