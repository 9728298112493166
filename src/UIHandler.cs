/*
 * Runs the menus and the beer counter through a single instance that Awake records and GetHandler
 * returns. Each menu sets Time.timeScale, shows its panel, then awaits a fresh
 * TaskCompletionSource that ContinueGame or ExitGame resolves. The main menu then plays the
 * cinematic before the game resumes, and Escape opens or closes the pause menu.
 */
using InputManager;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class UIHandler : MonoBehaviour
{
    enum UIActions
    {
        CONTINUE,
        EXIT
    }

    private InputActions input;
    public GameObject mainMenu;
    public GameObject pauseMenu;
    public GameObject endMenu;
    public CinematicScript cinematicPannel;
    public bool showMainMenu = true;

    /// <summary>
    /// Holds the one pending menu choice; each menu opening replaces it, so ContinueGame and
    /// ExitGame always answer the latest menu.
    /// </summary>
    private TaskCompletionSource<UIActions> selectedOptionSource;

    /// <summary>
    /// Assigned in Awake, so when several handlers exist the last one to wake is the one returned.
    /// </summary>
    private static UIHandler singuelton;

    public int nBeers;
    public int maxBeers = 9;
    public TextMeshProUGUI beerCounterText;

    private void Awake()
    {
        singuelton = this;
    }

    public static UIHandler GetHandler()
    {
        return singuelton;
    }

    private void Start()
    {
        input = new InputActions();
        input.Player.Escape.performed += ctx => { PauseMenu(); };
        input.Enable();
        mainMenu.active = false;
        pauseMenu.active = false;
        endMenu.active = false;
        cinematicPannel.gameObject.active = false;
        beerCounterText.SetText("0 / " + maxBeers);
        if(showMainMenu)
        {
            MainMenu();
        }
        else
        {
            MusicHandler.ChangeMusicTrack("BSO", 0.8f);
        }
        
    }
 
    public async void MainMenu()
    {
        Time.timeScale = 0;
        mainMenu.active = true;
        MusicHandler.ChangeMusicTrack("BSOMenu");
        // While timeScale is 0 the game is frozen behind the menu.
        selectedOptionSource = new TaskCompletionSource<UIActions>();
        UIActions result = await selectedOptionSource.Task;

        if (result == UIActions.EXIT)
        {
            // Application.Quit has no effect in the editor, so the code carries on to the
            // cinematic there.
            Application.Quit();
        }

        mainMenu.active = false;
        cinematicPannel.gameObject.active = true;

        // The cinematic is awaited while time is still stopped, and play resumes only after it
        // finishes.
        await cinematicPannel.PlayCinematic();
        cinematicPannel.gameObject.active = false;
        Time.timeScale = 1;
        MusicHandler.ChangeMusicTrack("BSO", 0.8f);

    }

    public async void PauseMenu()
    {
        // With time stopped, Escape only closes an open pause menu and is ignored during the main
        // menu or cinematic; during the ending it does nothing.
        if (Time.timeScale == 0 || endMenu.active)
        {
            if(pauseMenu.active)
            {
                ContinueGame();
            }
            return;
        }

        Time.timeScale = 0;
        pauseMenu.active = true;
        selectedOptionSource = new TaskCompletionSource<UIActions>();
        UIActions result = await selectedOptionSource.Task;

        if (result == UIActions.EXIT)
        {
            Application.Quit();
        }

        pauseMenu.active = false;
        Time.timeScale = 1;
    }

    public async void EndMenu()
    {
        // The ending runs in slow motion, not paused, so PauseMenu checks endMenu to ignore Escape.
        Time.timeScale = 0.3f;
        endMenu.active = true;
        selectedOptionSource = new TaskCompletionSource<UIActions>();
        UIActions result = await selectedOptionSource.Task;

        if (result == UIActions.EXIT )
        {
            Application.Quit();
        }

        endMenu.active = false;
        Time.timeScale = 1;
    }

    private void OnDestroy()
    {
        // The null check covers a handler destroyed before Start created the input actions.
        input?.Disable();
    }

    public void ExitGame()
    {
        // TrySetResult ignores a choice that is already resolved, so repeated presses are
        // harmless.
        if (selectedOptionSource != null)
        {
            selectedOptionSource.TrySetResult(UIActions.EXIT);
        }
    }

    public void ContinueGame()
    {
        if (selectedOptionSource != null)
        {
            selectedOptionSource.TrySetResult(UIActions.CONTINUE);
        }
    }

    public void AddBeer()
    {
        // Only the shown text changes; nBeers can go past maxBeers.
        nBeers++;
        beerCounterText.SetText(nBeers + " / " + maxBeers);
    }
}
