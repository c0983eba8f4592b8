/*
 * Adds a post-processing effect, run before the built-in stack, whose renderer passes amount and
 * an inverse projection matrix to a hidden shader and blits source to destination through its pass
 * 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(PostProcessGammaRenderer), PostProcessEvent.BeforeStack, "Dark Machine/Post Process Gamma",
		     true)]
public sealed class PostProcessGamma : PostProcessEffectSettings
{
    public FloatParameter amount = new FloatParameter { value = 1f };
}

public sealed class PostProcessGammaRenderer : PostProcessEffectRenderer<PostProcessGamma>
{
    public override void Render(PostProcessRenderContext context)
    {
	var sheet = context.propertySheets.Get(Shader.Find("Hidden/Dark Machine/Gamma Post Process"));
	sheet.properties.SetFloat("_Amount", settings.amount);

	//PASS PARAMETERS TO SHADER

	Matrix4x4 viewToWorld = GL.GetGPUProjectionMatrix(context.camera.projectionMatrix, true).inverse;
	// Inverting the GPU-adjusted projection, built for rendering into a texture, gives a
	// clip-to-view transform.
	sheet.properties.SetMatrix("_ClipToView", viewToWorld);


	// Send the post-processed source to the final output buffer
	context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }
}
