/*
 * Publishes the active presentation and starts its slide show. If the deck is not yet published,
 * the user first picks a save-as name, and the stored id and code tags are cleared. A publication
 * found by the stored id or code is reset and reused. Otherwise a new publication is created with
 * empty slides and uploaded. Each visible slide is then exported to a file and uploaded in order
 * with retries. Only after a fresh upload does the dialog save the copy, the show start and the
 * deck get marked as published; any exception is reported and shown as a retry message.
 */
namespace Alsazo.AlroLin.PowerPoint.Services
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Microsoft.Office.Interop.PowerPoint;
	using Microsoft.Office.Core;
	using Ninject;
	using Alsazo.AlroLin.Presenter.Model;
	using Alsazo.AlroLin.Presenter.Services;
	using Alsazo.AlroLin.PowerPoint.Utils;
	using Alsazo.AlroLin.PowerPoint.Views;
	using Alsazo.AlroLin.Server.Model;
	using Alsazo.AlroLin.Shared.Utils;
	using Vernacular;
	using MessageBox = System.Windows.MessageBox;
	using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
	using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

	/// <summary>
	/// Holds no state beyond the injected collaborators, so one instance can run successive
	/// publications.
	/// </summary>
	public class PublicationProcess : IPublicationProcess
	{
		private readonly IPublicationCreator _publicationCreator;
		private readonly IUploadThePublication _uploadThePublication;
		private readonly IUpdateThePublication _updateThePublication;
		private readonly IPowerPoint _powerPoint;
		private readonly ISendTheCurrentSlide _sendTheCurrentSlide;

		public PublicationProcess(
			IPublicationCreator publicationCreator,
			IUploadThePublication uploadThePublication,
			IUpdateThePublication updateThePublication,
			IPowerPoint powerPoint,
			ISendTheCurrentSlide sendTheCurrentSlide)
		{
			_publicationCreator = publicationCreator;
			_uploadThePublication = uploadThePublication;
			_updateThePublication = updateThePublication;
			_powerPoint = powerPoint;
			_sendTheCurrentSlide = sendTheCurrentSlide;
		}

		public async Task PublishCurrentPresentation()
		{
			try
			{
				var activePresentation = _powerPoint.ActivePresentation;
				// The same dialog is used later, where its Execute saves the copy under the name
				// chosen here.
				FileDialog dialog = activePresentation.Application.FileDialog[MsoFileDialogType.msoFileDialogSaveAs];
				if (!PresentationDecorator.IsPublished(activePresentation))
				{
					dialog.InitialFileName = GetSuggestedName(activePresentation);
					// FileDialog.Show returns 0 when the user cancels, which ends publishing
					// before anything is uploaded.
					if (dialog.Show() == 0) return;

					var filename = dialog.SelectedItems.Item(1);
					// Refuses to let the copy replace the file that is currently open.
					if (activePresentation.FullName.Equals(filename))
					{
						AlroLinMessageBox.Show(Catalog.GetString("Cannot overwrite original file. Please try again with a different name."), Catalog.GetString("OK"));
						return;
					}
					// With the tags gone, PublicationAlreadyExists finds nothing, so the copy gets
					// a new publication instead of reusing the original's.
					PresentationDecorator.DeleteIdAndCodeTag(activePresentation);
				}

				using (var progress = ThisAddIn.Services.Get<IPublicationProcessProgress>())
				{
					progress.Show();

					// Returns null when neither tag is set, which selects the fresh-upload path
					// below.
					var publicationAlreadyExists = await PublicationAlreadyExists(activePresentation);

					Publication publication;
					if (publicationAlreadyExists != null)
					{
						// Found a matching alrolin file.
						publication = publicationAlreadyExists;
						// An existing publication is reset rather than uploaded again. Returning
						// here skips the save, the slide show and the published mark below.
						await _updateThePublication.Reset(publication.Id, 0);
						// Telemetry
						Track.CancelledUploadDueToAlreadyExists(publication.Code);

						await progress.Done(publication.Code);
						return;
					}

					Track.BeginningUpload();

					publication = _publicationCreator.CreatePublicationWithEmptySlides(activePresentation);
					// The publication is uploaded before any slide, so its Id and Code exist for
					// the tracking, preparation and decoration that follow.
					await _uploadThePublication.UploadWithoutSlides(publication);

					Track.BeginningUploadCodeCreated(publication.Id, publication.Code);
					// we need to do some early prepare, that we'll be needing later
					await ThisAddIn.Services.Get<IPrepareThePublicationForStart>().PrepareForFirstTimeStart(publication);

					// mark as uploaded in powerpoint
					PresentationDecorator.Decorate(publication, true);

					// Files are exported in slide order. UploadSlides pairs them by index with
					// publication.Presentation.Slides, so both lists must have the same order and
					// count.
					var slideFiles = await ExportSlides(activePresentation, progress);
					await UploadSlides(slideFiles, publication, progress);

					await progress.Done(publication.Code);
				}

				// Finally, upload was successful, now save the copy under the chosen name
				dialog.Execute();

				// Ready to start
				activePresentation.SlideShowSettings.Run();

				PresentationDecorator.MarkAsPublished(activePresentation);

				PublicationHelper.SetPresentationFinalIfPublished(_powerPoint);
			}
			catch (Exception ex)
			{
				Track.Report(ex, "Upload of presentation failed");
				MessageBox.Show(Catalog.GetString("An error occured while sharing. Please retry."), Catalog.GetString("Share with Audience failed"));
			}
		}

		private static string GetSuggestedName(Presentation activePresentation)
		{
			// GetFileNameWithoutExtension also drops the directory, so the suggestion is a bare
			// file name.
			string initialFilename = Path.GetFileNameWithoutExtension(activePresentation.FullName);
			string extension = Path.GetExtension(activePresentation.FullName);
			// For "Deck.pptx" this suggests "Deck-AlroLin.pptx".
			return $"{initialFilename}-AlroLin{extension}";
		}

		private async Task<Publication> PublicationAlreadyExists(Presentation activePresentation)
		{
			// The id is checked first; the code is looked up only when no id is stored.
			var id = PresentationDecorator.GetId(activePresentation);
			if (!String.IsNullOrEmpty(id))
			{
				return await ThisAddIn.Services.Get<IGetThePublication>().GetById(id);
			}
			var code = PresentationDecorator.GetCode(activePresentation);
			if (!String.IsNullOrEmpty(code))
			{
				return await ThisAddIn.Services.Get<IGetThePublication>().GetByCode(code);
			}

			return null;
		}

		/// <summary>
		/// Skips hidden slides, and the index counts only visible ones. With three slides of which
		/// the second is hidden, the third slide is exported with index 1.
		/// </summary>
		private async Task<List<string>> ExportSlides(Presentation activePresentation, IPublicationProcessProgress progress)
		{
			var slideFiles = new List<string>();
			var visibleSlides = activePresentation.Slides.OfType<Slide>().Where(s => !s.IsHidden()).ToArray();
			var index = 0;
			foreach (var slide in visibleSlides)
			{
				var slideFile = await _publicationCreator.ExportSlideContent(slide, index);
				slideFiles.Add(slideFile);
				index++;
			}
			return slideFiles;
		}

		private async Task UploadSlides(List<string> slideFiles, Publication publication, IPublicationProcessProgress progress = null)
		{
			var allSlidesUploadedSuccesffully = true;
			for (var i = 0; i < slideFiles.Count(); i++)
			{
				// Assumes the publication has at least as many slides as there are files.
				var slide = publication.Presentation.Slides[i];

				await _publicationCreator.AddSlideContent(slideFiles[i], slide);

				// Each slide is retried until it is uploaded, so its final attempt decides.
				allSlidesUploadedSuccesffully &= await Retry.UntilTrue(async () =>
				{
					try
					{
						var slideStatus = await _uploadThePublication.UploadSlide(publication, slide);

						// Throwing here sends a false status through the same report-and-retry
						// path as an exception.
						if (!slideStatus)
							throw new Exception($"Slide upload failed at index {i}");

						Track.SlideUploaded(publication.Code, slide.Id, i);
						await Task.Delay(100);

						// Not awaited, so a slow notification does not hold up the next slide.
						NotifySlideContentChanged(publication, slide);

						// The double cast avoids integer division. With 4 files it reports 0, 25,
						// 50 and 75, and progress.Done marks the end.
						if (progress != null) progress.UpdateProgress((int)((double)i / slideFiles.Count * 100));

						return true;
					}
					catch (Exception ex)
					{
						Track.Report(ex, $"UploadOfSlideFailed_{i}");
						ThisAddIn.Services.Get<ILogger>().LogSlideUploadError(ex, publication.Code, slide.Id, i);
						return false;
					}
				}, false, 1000);
			}

			// Telemetry
			Track.FinishedUpload(publication.Code);

			// Becomes false if any slide's retry returned false.
			publication.IsUploadCompleted = allSlidesUploadedSuccesffully;
			await _updateThePublication.Update(publication);

			// Telemetry
			Track.AddinPresentationPublished(publication.Code);
		}

		/// <summary>
		/// Async void: the caller does not wait for the send; a failed send is reported.
		/// </summary>
		private async void NotifySlideContentChanged(Publication publication, Alsazo.AlroLin.Presenter.Model.Slide slide)
		{
			// The change is filled from the publication's Id and the uploaded slide's Id.
			var slideContentChange = new SlideContentChange() {
				PresentationCode = publication.Id,
				SlideId = slide.Id
			};
			try
			{
				await _sendTheCurrentSlide.Send(slideContentChange);
			}
			catch (Exception ex)
			{
				Track.Report(ex, "Sending slide content change failed");
			}
		}
	}
}
