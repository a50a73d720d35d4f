/*
 * Shows a popup with three random digits drawn as localized number sprites, which the user must
 * tap in the same order on a ten-key keypad. Open reuses or instantiates a single prefab instance,
 * stores the callback and language, and OnOpen resets the tries, reloads sprites and rewires
 * buttons when needed, draws a fresh code and plays the open tween. Taps count only while
 * enableAnswer is true; the third digit closes that gate and starts a coroutine that compares the
 * input with the answer. A match reports true, and a third wrong entry reports false; both then
 * close the popup, which deactivates the object after its tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZaldeVik.Util
{
    public class KidsLock : MonoBehaviour
    {
        #region public
        /// <summary>
        /// Receives true after a correct code and false once the allowed wrong tries are used up.
        /// </summary>
        public delegate void KidsLockDel(bool success);
        public KidsLockDel result;
        #endregion

        #region variable
        private const float portraitCanvasMatch = 0.35f;
        private const float btnOffset = 279.5f;
        private const string imagePath = "KidsLock/Images";

        /// <summary>
        /// Shared instance that Open reuses; a new one is made from the prefab only when it is null
        /// or its object is gone.
        /// </summary>
        public  static KidsLock      instance;
        private Transform            images;
        private Image[]              inputImages;
        private Sprite[]             inputResources;
        private Image[]              wordNumsImages;
        private Image[]              wordNumsCommaImages;
        private Sprite[]             wordNumResources;
        private Sprite               wordNumCommaResource;
        private Button[]             buttons;
        private Image                title;
        private Image                fade;

        private SystemLanguage       language;
        public SystemLanguage Language
        {
            get { return language; }
            set { language = value; }
        }
        /// <summary>
        /// The three target digits, each 0 to 9, replaced by InitLock on every open and after every
        /// wrong entry.
        /// </summary>
        private int[]                answers;
        /// <summary>
        /// Gate for OnInput: false during the open tween, while checking and after a result; true
        /// once the open tween ends or after a wrong entry resets the code.
        /// </summary>
        private bool                 enableAnswer;
        /// <summary>
        /// Digits typed so far, in order; it never holds more than three.
        /// </summary>
        private List<int>            inputs = new List<int>();
        /// <summary>
        /// Wrong full entries since the last open; reaching tryMaxCount reports failure.
        /// </summary>
        private int                  tryCount;
        private int                  tryMaxCount = 3;
        #endregion

        #region public Function
        /// <summary>
        /// Reuses the existing instance when there is one. Images are built on the first open and
        /// rebuilt only when the requested language differs from the one last shown.
        /// </summary>
        public static void Open(KidsLockDel callback, SystemLanguage language)
        {
            // Loads and instantiates the prefab only when there is no usable instance.
            if (instance == null || instance.gameObject == null)
            {
                GameObject cp = Instantiate(Resources.Load("KidsLock/KidsLock") as GameObject);
                cp.name = "kidsLock";
                instance = cp.GetComponent<KidsLock>();
            }
            
            // Comparing with the previous language decides whether sprites must be reloaded;
            // images being null also forces a load, e.g. a fresh instance whose default language
            // equals the requested one.
            SystemLanguage previousLanguage = instance.Language;
            instance.Language = language;
            instance.result = callback;
            instance.OnOpen(previousLanguage != language || instance.images == null);
        }
        #endregion

        #region private Fucntion
        public void OnOpen(bool isLanguageChagned)
        {
            // Each open starts with a full set of tries, and input stays blocked until the open
            // animation finishes.
            tryCount = 0;

            enableAnswer = false;
            gameObject.SetActive(true);

            // InitImages must run before InitLock, which writes into the image arrays that
            // InitImages creates.
            if (isLanguageChagned)
                InitImages();

            InitLock();
            StartCoroutine(PlayOpenAnim());
        }

        private IEnumerator PlayOpenAnim()
        {
            // The fade goes from transparent to alpha 75 of 255 in 0.1 s while the panel grows
            // from zero scale.
            LeanTween.value(fade.gameObject, new Color32(0, 0, 0, 0)
                                           , new Color32(0, 0, 0, 75), .1f)
                .setOnUpdateColor(color => { fade.color = color; });
            images.localScale = new Vector3(0, 0, 1);
            // Polls the scale tween id every frame, so answers are enabled only after the panel
            // has fully opened.
            int openId = LeanTween.scale(images.gameObject
                                       , Vector3.one
                                       , .2f).setEaseOutBack().id;
            while (LeanTween.isTweening(openId)) yield return null;

            enableAnswer = true;
        }

        public void Close()
        {
            Sc_PopupController.Instance.SetActiveState(false);
            StartCoroutine(PlayCloseAnim());
        }

        private IEnumerator PlayCloseAnim()
        {
            SoundManager.Instance.PlaySound("KidsLock/Sounds/button");
            LeanTween.value(fade.gameObject, new Color32(0, 0, 0, 75)
                                           , new Color32(0, 0, 0, 0), .1f)
                .setOnUpdateColor(color => { fade.color = color; });
            int closeId = LeanTween.scale(images.gameObject
                                       , new Vector3(0, 0, 1)
                                       , .2f).setEaseInBack().id;
            while(LeanTween.isTweening(closeId))    yield return null;

            // The object is deactivated rather than destroyed, so the next Open can reuse it.
            gameObject.SetActive(false);
        }

        private void InitImages()
        {
            //변수지정
            images           = transform.Find("Images");
            // images and fade are assigned only here, so both animations depend on InitImages
            // having run at least once.
            fade             = transform.Find("Fade").GetComponent<Image>();
            
            inputResources   = new Sprite[10];
            // Keypad digit sprites, indexed by digit and loaded for the current language.
            for(int i = 0; i <= 9; i++)
                inputResources[i] = ResourceLoader.Load<Sprite>(string.Format("{0}/kidslock_num_{1}", imagePath, i), language);
            
            inputImages      = new Image[3];
            Transform inputPanel = images.Find("Input_Panal");
            for (int i = 0; i <= 2; i++)
            {
                inputImages[i] = inputPanel.Find(string.Format("Input_{0}", i)).GetComponent<Image>();
                inputImages[i].gameObject.SetActive(false);
            }

            //버튼 초기화
            buttons          = new Button[10];
            Transform buttonPanel = images.Find("Button_Panel");
            for (int i = 0; i <= 9; i++)
                buttons[i] = buttonPanel.Find(string.Format("Button_{0}", i)).GetComponent<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copying the loop variable gives each listener its own digit rather than the
                // loop's final value.
                int digit = i;
                // Clearing first keeps a rebuild after a language change from stacking handlers,
                // so one tap still adds one digit.
                buttons[i].onClick.RemoveAllListeners();
                buttons[i].onClick.AddListener(() => OnInput(digit));
            }

            wordNumResources  = new Sprite[10];
            for(int i = 0; i <= 9; i++)
                wordNumResources[i] = ResourceLoader.Load<Sprite>(string.Format("{0}/kidslock_wordnum_{1}", imagePath, i), language);
            wordNumCommaResource = ResourceLoader.Load<Sprite>(string.Format("{0}/kidslock_wordnum_comma", imagePath), language);

            Transform wordNumPanel = images.Find("Wordnum_Panal");
            wordNumsImages     = new Image[3];
            for(int i = 0; i <= 2; i++)
                wordNumsImages[i] = wordNumPanel.Find(string.Format("word_{0}", i)).GetComponent<Image>();
            wordNumsCommaImages = new Image[2];
            for(int i = 0; i <= 1; i++)
            {
                wordNumsCommaImages[i] = wordNumPanel.Find(string.Format("comma_{0}", i)).GetComponent<Image>();
                wordNumsCommaImages[i].sprite = wordNumCommaResource;
                wordNumsCommaImages[i].SetNativeSize();
            }

            //타이틀
            title = images.Find("Title").GetComponent<Image>();
            title.sprite = ResourceLoader.Load<Sprite>(string.Format("{0}/title", imagePath), language);
            title.SetNativeSize();

            //닫기버튼
            Button btnClose = images.Find("Btn_Close").GetComponent<Button>();
            btnClose.onClick.RemoveAllListeners();
            btnClose.onClick.AddListener(() => {
                Close();
            });
            // Portrait screens match the canvas to width (0), landscape screens to height (1).
            if (Screen.width < Screen.height)
                GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
            else
                GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }

        private void InitLock()             //Lock을 랜덤하게 셋팅해주는 함수
        {
            answers = new int[3];
            inputs = new List<int>();

            for (int i = 0; i < 3; i++)
            {
                // With int bounds the upper bound is excluded, so each digit is 0 to 9, e.g. a
                // code of 4, 0, 7.
                int random   = Random.Range(0, 10);
                answers[i]   = random;
                
                wordNumsImages[i].sprite = wordNumResources[random];
                wordNumsImages[i].SetNativeSize();
            }

            // Hides previously typed digits, so a retry starts with an empty display.
            for (int i = 0; i < inputImages.Length; i++)
                inputImages[i].gameObject.SetActive(false);
        }

        private void OnInput(int digit)         //사용자 입력값을 받는 함수
        {
            // The click sound plays even when the tap is ignored.
            SoundManager.Instance.PlaySound("KidsLock/Sounds/button");
            if (enableAnswer == false)          return;
            // Ignores a fourth tap; after three digits the gate is already closed as well.
            if (inputs.Count > 2)               return;

            // inputs.Count is the next free slot: the first digit goes to Input_0, the second to
            // Input_1.
            inputImages[inputs.Count].gameObject.SetActive(true);
            inputImages[inputs.Count].sprite = inputResources[digit];
            inputImages[inputs.Count].SetNativeSize();
            inputs.Add(digit);

            if (inputs.Count >= 3)
            {
                // Closing the gate before the check stops further taps from changing the entry
                // being checked.
                enableAnswer = false;
                StartCoroutine(CheckInputsCorrect());
            }
        }

        private IEnumerator CheckInputsCorrect()    //사용자의 입력값이 정답인지 유무를 반환하는 함수
        {
            bool isCorrect = true;
            // Digits must match by position: answer 4, 0, 7 rejects input 7, 0, 4.
            for (int i = 0; i <= 2; i++)
                if (inputs[i] != answers[i])    isCorrect = false;
            if (isCorrect)
            {
                // A short pause lets the last digit show before success is reported.
                yield return new WaitForSeconds(.1f);
                result.Invoke(true);
                Close();
            }
            else
            {
                // Counted before the shake, so with tryMaxCount 3 the third wrong entry brings
                // tryCount to 3 and ends in failure.
                tryCount++;
                yield return PlayWrongAnim();
                if(tryCount >= tryMaxCount)   //3번 틀린경우 실패처리
                {
                    result.Invoke(false);
                    Close();
                }
                else
                {
                    // A wrong entry gets a new random code rather than another attempt at the same
                    // one.
                    InitLock();
                    enableAnswer = true;
                }
            }
        }

        private IEnumerator PlayWrongAnim()
        {
            // Punch easing shakes the panel horizontally by up to 40 units; the 0.3 s wait matches
            // the tween, so the retry starts after the shake.
            LeanTween.moveLocalX(images.gameObject, 40, .3f)
                .setEasePunch();
            yield return new WaitForSeconds(.3f);
        }
        #endregion
    }
}
