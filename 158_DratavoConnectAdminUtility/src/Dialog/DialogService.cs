/*
 * Shows modal dialogs and message boxes on the main window and runs the async work behind their
 * buttons. AskConfirmActionAsync opens a yes/no dialog whose Closing handler, on Yes, defers the
 * close, runs the action on a worker thread and sends status strings back through the UI
 * dispatcher. ShowContentDialogAsync hosts a view model, copies its button text and enabled state
 * into the dialog as they change, and wires its primary and close actions to click handlers that
 * also defer the dialog until the work finishes. Handlers are attached before ShowAsync and
 * detached after it returns.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Serilog;
using Dratavo.Connect.Common.Logging;
using System;
using System.Reflection;
using System.ComponentModel;
using System.Threading.Tasks;
using Dratavo.Connect.AdminUtility.Dialog;

namespace Dratavo.Connect.AdminUtility.Dialog
{
    public class DialogService
    {
        /// <summary>
        /// The logger is keyed to the type that declares this member.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType)!;

        /// <summary>
        /// Returns the view model's ActionSuccess once the dialog has closed; the Closing handler
        /// sets it true only after the action finishes without throwing.
        /// </summary>
        public async Task<bool> AskConfirmActionAsync(string title, string message, Func<Action<string>, Task> action)
        {
            var dialogContent = new DialogLoadingViewModel
            {
                Message = message,
                Action = action
            };

            var dialog = new FAContentDialog
            {
                PrimaryButtonText = App.Translation("Dialog_YesBtn"),
                CloseButtonText = App.Translation("Dialog_NoBtn"),
                Title = title,
                Content = dialogContent
            };
            dialog.Closing += OnContentDialogClosing;

            Log.Debug("Opening dialog '{Title}' for confirmation...", title);
            await dialog.ShowAsync();
            // Detached after the dialog has closed, so the handler stays on this dialog only while
            // it is open.
            dialog.Closing -= OnContentDialogClosing;
            return dialogContent.ActionSuccess;
        }

        /// <summary>
        /// Any result other than Primary lets the dialog close at once. Primary takes a deferral,
        /// so the dialog stays open in its loading state until the action succeeds or its error box
        /// is dismissed.
        /// </summary>
        private void OnContentDialogClosing(FAContentDialog sender, FAContentDialogClosingEventArgs evt)
        {
            var dialogTitle = sender.Title;
            Log.Debug("Dialog '{Title}' result is {Result}", dialogTitle, evt.Result);
            if (sender.Content is not DialogLoadingViewModel dialogContent)
            {
                Log.Error("Dialog '{Title}' error: Unexpected dialog content of type {Type}", dialogTitle, sender.Content?.GetType());
                return;
            }

            if (evt.Result == FAContentDialogResult.Primary)
            {
                // The deferral holds the close until Complete is called on the UI thread below.
                var deferral = evt.GetDeferral();
                dialogContent.IsLoading = true;
                // The action runs off the UI thread, so each status string it reports is logged
                // and then written to Status through Dispatcher.UIThread.Invoke.
                Task.Run(async () =>
                {
                    try
                    {
                        await dialogContent.Action(s =>
                        {
                            Log.Debug("Dialog '{Title}' status update: {Status}", dialogTitle, s);
                            Dispatcher.UIThread.Invoke(() => dialogContent.Status = s);
                        });
                        // This is set before the deferral completes, so AskConfirmActionAsync
                        // reads true once ShowAsync returns.
                        dialogContent.ActionSuccess = true;
                        Dispatcher.UIThread.Invoke(() => deferral.Complete());
                        Log.Debug("Dialog '{Title}' action completed", dialogTitle);
                    }
                    catch (Exception e)
                    {
                        // On failure the inner exception's message is shown if there is one. The
                        // deferral completes only after the error box is closed, and Cancel is not
                        // set, so the dialog then closes with ActionSuccess unchanged.
                        Log.Error(e, "Dialog '{Title}' error", dialogTitle);
                        await Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await MessageBoxManager.GetMessageBoxStandard(App.Translation("Error"), e.InnerException?.Message ?? e.Message, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning).ShowWindowDialogAsync(App.MainWindow);
                            deferral.Complete();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Only content that implements IDialogContentViewModel with a non-null PrimaryActionAsync
        /// gets a primary button. Its starting texts and enabled state come from the view model:
        /// null texts fall back to translated defaults, and a null enabled state means enabled.
        /// Live updates then arrive through PropertyChanged.
        /// </summary>
        public async Task ShowContentDialogAsync(string title, object content)
        {
            var dialog = new FAContentDialog
            {
                Title = title,
                FullSizeDesired = false,
                CloseButtonText = App.Translation("Dialog_CloseBtn"),
                DefaultButton = FAContentDialogButton.Close,
                Content = content
            };

            PropertyChangedEventHandler? propertyChangedHandler = null;
            if (content is IDialogContentViewModel dcv && dcv.PrimaryActionAsync != null)
            {
                dialog.IsPrimaryButtonEnabled = dcv.PrimaryActionEnabled ?? true;
                dialog.PrimaryButtonText = dcv.PrimaryActionText ?? App.Translation("Dialog_SaveBtn");
                dialog.CloseButtonText = dcv.CloseActionText ?? App.Translation("Dialog_CloseBtn");
                propertyChangedHandler = (_, arg) => OnContentDialogPropertyChanged(dialog, dcv, arg.PropertyName);
                dcv.PropertyChanged += propertyChangedHandler;

                if (dcv.PrimaryActionAsync != null)
                {
                    dialog.DefaultButton = FAContentDialogButton.Primary;
                    dialog.PrimaryButtonClick += OnContentDialogPrimaryClicked;
                }
                // The close action is wired only inside this branch, so it takes effect only when
                // a primary action also exists.
                if (dcv.CloseActionAsync != null)
                {
                    dialog.CloseButtonClick += OnContentDialogCloseClicked;
                }
            }

            await dialog.ShowAsync();

            // After the dialog closes, the handlers added above are removed from the view model
            // and the dialog.
            if (content is IDialogContentViewModel v)
            {
                v.PropertyChanged -= propertyChangedHandler;

                if (v.PrimaryActionAsync != null)
                {
                    dialog.PrimaryButtonClick -= OnContentDialogPrimaryClicked;
                }
                if (v.CloseActionAsync != null)
                {
                    dialog.CloseButtonClick -= OnContentDialogCloseClicked;
                }
            }
        }

        /// <summary>
        /// The click is deferred while PrimaryActionAsync runs on a worker thread. Cancel is then
        /// set on the UI thread to the negation of its result: false keeps the dialog open, and
        /// true lets it close.
        /// </summary>
        private void OnContentDialogPrimaryClicked(FAContentDialog sender, FAContentDialogButtonClickEventArgs evt)
        {
            var dialogTitle = sender.Title;
            if (sender.Content is not IDialogContentViewModel dialogContent)
            {
                Log.Error("Dialog '{Title}' error: Unexpected dialog content of type {Type}", dialogTitle, sender.Content?.GetType());
                return;
            }
            
            if(dialogContent.PrimaryActionAsync == null)
            {
                return;
            }

            var deferral = evt.GetDeferral();

            _ = Task.Run(async () =>
            {
                try
                {
                    bool result;
                    result = await dialogContent.PrimaryActionAsync();
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        evt.Cancel = !result;
                        deferral.Complete();
                    });

                    Log.Debug("Dialog '{Title}' action completed. Closing now: {Result}", dialogTitle, result);
                }
                catch (Exception e)
                {
                    // When the action throws, the error box is shown and the deferral then
                    // completes without Cancel set, so the dialog closes after the error.
                    Log.Error(e, "Dialog '{Title}' error", dialogTitle);
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await MessageBoxManager.GetMessageBoxStandard(App.Translation("Error"), e.InnerException?.Message ?? e.Message, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning).ShowWindowDialogAsync(App.MainWindow);
                        deferral.Complete();
                    });
                }
            });
        }

        /// <summary>
        /// When the content is not loading, nothing is deferred and the dialog closes normally.
        /// While it is loading, an action that cannot be cancelled blocks the close and shows a
        /// notice. A cancellable action goes through AskConfirmActionAsync, which runs
        /// CloseActionAsync, and the dialog stays open unless the user confirms and that action
        /// succeeds.
        /// </summary>
        private void OnContentDialogCloseClicked(FAContentDialog sender, FAContentDialogButtonClickEventArgs evt)
        {
            var dialogTitle = sender.Title;
            if (sender.Content is not IDialogContentViewModel dialogContent)
            {
                Log.Error("Dialog '{Title}' error: Unexpected dialog content of type {Type}", dialogTitle, sender.Content?.GetType());
                return;
            }

            if(dialogContent.CloseActionAsync == null)
            {
                return;
            }

            if (dialogContent.IsLoading)
            {
                var deferral = evt.GetDeferral();
                // The async lambda returns to Invoke at its first await; the deferral keeps the
                // click pending until the lambda reaches Complete.
                Dispatcher.UIThread.Invoke(async () =>
                {
                    if (!dialogContent.IsCancellable)
                    {
                        evt.Cancel = true;
                        await MessageBoxManager.GetMessageBoxStandard(dialogContent.Title, App.Translation("Dialog_ActionNotCancellable"), ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.None).ShowWindowDialogAsync(App.MainWindow);
                        deferral.Complete();
                        return;
                    }

                    // The nested dialog's status callback is ignored. The result is true only if
                    // the user chose Yes and CloseActionAsync completed without throwing.
                    bool result = await AskConfirmActionAsync(dialogContent.Title, App.Translation("Dialog_CancelMessage"),
                        async _ => await dialogContent.CloseActionAsync()
                    );
                    if (!result)
                    {
                        evt.Cancel = true;
                    }
                    deferral.Complete();
                });
            }
        }

        /// <summary>
        /// The box shows msg, a newline, and then the exception text, inner exception first; with
        /// no exception the second line is empty. It is dispatched to the UI thread, so it can be
        /// called from worker threads.
        /// </summary>
        public async Task ShowErrorMessageBoxAsync(string msg, Exception? e = null)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
                await MessageBoxManager.GetMessageBoxStandard(App.Translation("Error"), msg + "\n" + (e?.InnerException?.Message ?? e?.Message ?? ""), ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning).ShowWindowDialogAsync(App.MainWindow));
        }

        /// <summary>
        /// result is assigned inside the UI-thread callback and read only after that callback's
        /// task has finished. Only Yes gives true; No or dismissing the box gives false.
        /// </summary>
        public async Task<bool> AskConfirmWarningMessageBoxAsync(string title, string msg)
        {
            var result = ButtonResult.None;
            await Dispatcher.UIThread.InvokeAsync(async() =>
            {
                var para = new MessageBoxStandardParams
                {
                    ContentTitle = title,
                    ContentMessage = msg,
                    MaxWidth = 500,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = MsBox.Avalonia.Enums.Icon.Warning,
                    ButtonDefinitions = ButtonEnum.YesNo,
                };

                result = await MessageBoxManager.GetMessageBoxStandard(para).ShowWindowDialogAsync(App.MainWindow);
            });

            return result == ButtonResult.Yes;
        }

        /// <summary>
        /// Copies view model changes to the open dialog on the UI thread. Only the three button
        /// properties are mirrored: a null PrimaryActionEnabled means enabled, while null texts are
        /// copied as they are rather than replaced by translated defaults.
        /// </summary>
        private void OnContentDialogPropertyChanged(FAContentDialog dialog, IDialogContentViewModel dcv, string property)
        {
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                switch (property)
                {
                    case nameof(dcv.PrimaryActionText):
                        dialog.PrimaryButtonText = dcv.PrimaryActionText;
                        break;
                    case nameof(dcv.PrimaryActionEnabled):
                        dialog.IsPrimaryButtonEnabled = dcv.PrimaryActionEnabled ?? true;
                        break;
                    case nameof(dcv.CloseActionText):
                        dialog.CloseButtonText = dcv.CloseActionText;
                        break;
                }
            });
        }
    }
}
