/*
 * Pulses the emission of two shared materials. timer moves back and forth between minEmission and
 * maxEmission at multiplyer per second. It is converted with LinearToGammaSpace and scales each
 * base colour written to _EmissionColor. Because material assets are edited, every renderer using
 * them pulses together.
 */
using UnityEngine;

public class PumpkinEmissionLerpScript : MonoBehaviour
{
    public Material orangePumpkinMat;
    public Material greenPumpkinMat;

    public Color32 orangeNoEmissionColor;
    public Color32 greenNoEmissionColor;


    public float timer;
    private bool increaseEmission;
    public float multiplyer;
    public float maxEmission;
    public float minEmission;
    private void Start()
    {
        
    }
    private void FixedUpdate()
    {
        // Direction flips only after timer passes a bound, so it can overshoot by one step; from
        // 0.99 with multiplyer 2 and a 0.02 s step it reaches 1.03 before turning.
        if (timer >= maxEmission)
        {
            increaseEmission = false;
        }
        else if (timer <= minEmission)
        {
            increaseEmission = true;
        }


        if (increaseEmission)
        {
            timer += Time.deltaTime * multiplyer;
        }
        else
        {
            timer -= Time.deltaTime * multiplyer;
        }

        Color orangeFinalColor = (Color)orangeNoEmissionColor * Mathf.LinearToGammaSpace(timer);
        orangePumpkinMat.SetColor("_EmissionColor", orangeFinalColor);

        Color greenFinalColor = (Color)greenNoEmissionColor * Mathf.LinearToGammaSpace(timer);
        greenPumpkinMat.SetColor("_EmissionColor", greenFinalColor);
    }
}
