/*
 * Plays a scripted dialogue cutscene in which a chef image appears, lines of text are typed out,
 * the chef flickers and is replaced by a fish, and everything fades out. Each line is revealed by
 * ShowText and then held until AwaitForContinue's task is completed by Continue. Continue,
 * triggered by the Action or Escape input, both finishes the current typing and releases the
 * pending wait.
 */
using System.Threading.Tasks;
using InputManager;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CinematicScript : MonoBehaviour
{
    public TextMeshProUGUI dialogueText;
    public Image chefImage;
    public Image fishImage;
    
    /// <summary>
    /// Cleared when a line starts; once set, the next typing step shows the whole line.
    /// </summary>
    private bool endCharacterFlow;
    private InputActions input;
    private TaskCompletionSource<bool> continueSource;

    private void Awake()
    {
        input = new InputActions();
        input.Player.Action.performed += ctx => Continue();
        input.Player.Escape.performed += ctx => Continue();

        chefImage.enabled = false;
        fishImage.enabled = false;
        dialogueText.enabled = false;
    }

    public async Task ShowText(string str)
    {
        dialogueText.SetText(str);
        dialogueText.maxVisibleCharacters = 0;
        int maxChars = str.Length;
        
        endCharacterFlow = false;
        // One character per 50 ms, so a 20-character line types in about a second.
        for (int i = 0; i < maxChars; i++)
        {
            if (endCharacterFlow)
            {
                dialogueText.maxVisibleCharacters = maxChars;
                break;
            }

            dialogueText.maxVisibleCharacters++;
            await Task.Delay(50);
        }
    }

    public async Task FlickChefImage()
    {
        // Ten off/on cycles of 200 ms total last about two seconds and end with the image shown.
        for (int i = 0; i < 10; i++)
        {
            chefImage.enabled = false;
            await Task.Delay(100);
            chefImage.enabled = true;
            await Task.Delay(100);
        }

    }

    public async Task PlayCinematic()
    {
        input.Enable();
        
        // Chef image appears
        chefImage.enabled = true;
        await Task.Delay(500);
        dialogueText.enabled = true;
        
        // Dialogue
        await ShowText("Anda! ¿Quién ha dejado esta lata de caviar en mi huerto aquapónico?");
        await AwaitForContinue();
        await ShowText("Este tipo de contaminaciones no se pueden permitir, pueden tener efectos irreversibles en la calidad del producto");
        await AwaitForContinue();
        await ShowText("Además pone algo muy extraño en la etiqueta...");
        await AwaitForContinue();
        await ShowText("\"Si me comes esturión serás, vuelve a comerme y a humano volverás\"");
        await AwaitForContinue();
        await ShowText("Hummm vaya");
        await AwaitForContinue();
        await ShowText("Quizás debí leerlo antes de haberlo comido");
        await AwaitForContinue();
        
        // Flick image and shows the fish
        await FlickChefImage();
        await Task.Delay(100);
        
        chefImage.enabled = false;
        await Task.Delay(500);
        fishImage.enabled = true;
        await Task.Delay(500);
        
        await ShowText("*GLUP GLUP GLUP* (Que desastre, esto si que no entraba en mis planes)");
        await AwaitForContinue();
        await ShowText("*GLUP GLUP GLUP* (Creo que había otra lata por aquí, vamos a buscarla para recuperar mi forma humana...)");
        await AwaitForContinue();
        
        // End of the cinematic
        dialogueText.enabled = false;
        await Task.Delay(500);
        fishImage.enabled = false;
        await Task.Delay(500);
        
        input.Disable();
    }

    public Task AwaitForContinue()
    {
        // Each wait gets a new source, so a press while text is still typing only reaches the
        // earlier, already completed source and skips typing without skipping the next prompt.
        continueSource = new TaskCompletionSource<bool>();
        return continueSource.Task;
    }

    public void Continue()
    {
        endCharacterFlow = true;
        // The null check covers presses before the first wait; TrySetResult ignores extra presses
        // on a finished source.
        continueSource?.TrySetResult(true);
    }
}
