/*
 * Callbacks a form summary screen implements: clear it, add titles, text, questions with required
 * marks, answers and per-question photos, toggle editing, and expose its FormHelper.
 */
using System.Collections.Generic;
using SharedCore.Helpers;

namespace SharedCore.Interfaces;

public interface FormSummaryDelegate
{
    void ClearScreen();
    
    void AddSummaryTitle(string pText);
    
    void AddSummaryText(string pText);

    void AddSummaryQuestion(string pText, bool pIsRequired);
    
    void AddSummaryAnswer(string pText);

    void AddSummaryAnswerPhotos(long pQuestionId, List<string> pPhotos);

    void ToggleEditButton(bool pShow);

    FormHelper FormHelper { get; }
}
