/*
 * Scrolls a list of credit strings up the screen as a chain of text boxes while music plays, then
 * closes itself. Show loads the data the first time, creates the first box and starts the music.
 * Update moves every box upward, adds the next box when the last one has risen far enough, and
 * destroys the top one once it has scrolled past. When no boxes remain it starts the fade-out.
 * Hide is reached after the fade or through the close button; it stops the music, destroys any
 * remaining boxes and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : MonoBehaviour
{
    [SerializeField] private GameObject _textContainer;
    private List<string> _creditsData;
    private float _textHeight;
    private GameObject _textBoxObject;
    private List<Text> _activeTextBoxes;
    private int _nextDataIndex;
    private bool _startMusic;
    /// <summary>
    /// Upward scroll speed in units per second; at 60 frames per second each box moves about 2.08
    /// units a frame.
    /// </summary>
    private float _speed = 125f;
    /// <summary>
    /// Cleared while the music fades, so OnCloseButton cannot cut the fade short.
    /// </summary>
    private bool _canSkip = true;
    private void Init()
    {
        Credits credits = Resources.Load<Credits>("Main/Credits");
        _creditsData = credits.ToCreditsString();

        _textBoxObject = Resources.Load<GameObject>("Map/CreditsTextBox");

        _activeTextBoxes = new List<Text>();
    }

    private void AddNextTextBox()
    {
        // Does nothing once every entry has a box, so no more boxes are created after the last
        // credit.
        if (_nextDataIndex < _creditsData.Count)
        {
            GameObject obj = Instantiate(_textBoxObject);
            Text t = obj.GetComponent<Text>();
            t.text = _creditsData[_nextDataIndex];

            _activeTextBoxes.Add(t);

            // Passing false keeps the prefab's local layout relative to the container instead of
            // its world position.
            obj.transform.SetParent(_textContainer.transform, false);

            _nextDataIndex++;
        }
    }

    private void RemoveTopTextBox()
    {
        Text textToRemove = _activeTextBoxes[0];
        Destroy(textToRemove.gameObject);
        _activeTextBoxes.RemoveAt(0);
    }

    private void Update()
    {
        bool canChangeTextBox = true;
        for (int i = 0; i < _activeTextBoxes.Count; i++)
        {
            Text t = _activeTextBoxes[i];
            GameObject boxObj = t.gameObject;
            // The box's y position less its preferred text height. The top box is removed once
            // this passes 0, and the next box is added once the last box's value passes -1700.
            float boxY = boxObj.transform.position.y - t.preferredHeight;

            if (canChangeTextBox && i == 0 && boxY > 0)
            {
                RemoveTopTextBox();
                if (_activeTextBoxes.Count == 0)
                {
                    BeginFadeOut();
                }
                canChangeTextBox = false; // Only one textbox should be removed in a pass
            }

            if (canChangeTextBox && i == _activeTextBoxes.Count - 1 && boxY > -1700)
            {
                AddNextTextBox();
                canChangeTextBox = false; // Only one textbox should be added in a pass
            }

            
            boxObj.transform.Translate(Vector3.up * Time.deltaTime * _speed);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if(_creditsData == null)
        {
            // Loaded once; later calls reuse the same data and prefab.
            Init();
        }

        _nextDataIndex = 0;
        AddNextTextBox();

        PlayMusic();

        _canSkip = true;

        // Keeps the device awake while the credits run; Hide restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public void Hide()
    {
        MusicController.Instance.StopMusic();

        if (_activeTextBoxes != null)
        {
            while (_activeTextBoxes.Count > 0)
            {
                RemoveTopTextBox();
            }
        }

        gameObject.SetActive(false);

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private void PlayMusic()
    {
        MusicController.Instance.PlayMusic("audio/music/ZBVille3");
    }

    private void BeginFadeOut()
    {
        // With music on, the fade plays first and Hide runs when it ends; otherwise the panel
        // closes at once.
        if (DataManager.Instance.CurrentUserData.music)
        {
            _canSkip = false;
            StartCoroutine(FadeOutMusic());
        }
        else
        {
            Hide();
        }
    }

    private IEnumerator FadeOutMusic()
    {
        AudioSource s = MusicController.Instance.GetAudioSource();
        int steps = 10;
        for (int i = 0; i < steps; i++)
        {
            // Volume drops by a tenth each step: 0.9, 0.8 and so on down to 0 on the tenth step,
            // about two seconds in all.
            s.volume = 1 - (i + 1) / (float)steps;
            yield return new WaitForSeconds(0.2f);
        }

        Hide();
    }

    public void OnCloseButton()
    {
        if (_canSkip)
        {
            Hide();
        }
    }
}
