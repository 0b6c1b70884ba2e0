/*
 * Asks the backend to comment a piece of code and turns the answer into a CommentCodeModel.
 * GetCommentCode builds the request once, then loops. Each pass reads fresh credentials, builds a
 * header and calls GetComment through the inherited TryExecute. On each 401 it refreshes the
 * session while the budget lasts. Any final status other than 200 becomes a DomainException. A
 * "rewrite" answer replaces the code with the first output's content, after CleanResponse strips a
 * code fence. An "insert" answer is merged line by line into the original code.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.Comment;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.CommentCode.Model;
using Norlelio.Docify.Domain.CommentCode.UseCase;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Norlelio.Docify.Application.Services
{
    public class CommentCodeService : CommonService, ICommentCodeUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly ILogin _Login;
        private readonly IAlratraRepository _AlratraRepository;
        public CommentCodeService(IVariableConfig variableConfig, ILogin Login, IAlratraRepository AlratraRepository)
        {
            _VariableConfig = variableConfig;
            _AlratraRepository = AlratraRepository;
            _Login = Login;

        }
        public async Task<CommentCodeModel?> GetCommentCode(string code, string filePath)
        {        
            GenCommentRequest requestBody = new GenCommentRequest(code,filePath);
            // This one budget does two jobs. It is the attempt count given to TryExecute, and it is
            // also the number of session refreshes still allowed after a 401.
            int retryTimes = _VariableConfig.MaxtimeRetry;
            GenCommentResponse response;
            DocifyCredentials credentials;
            while (true)
            {
                // Credentials and header are rebuilt on every pass, so a request made after
                // RefreshSession carries the renewed session.
                credentials = await _Login.CurrentUserCredential(false);
                GenCommentHeader requestHeader = new GenCommentHeader(credentials);
                response = await TryExecute(async () =>
                {
                    return await _AlratraRepository.GetComment(requestBody, requestHeader);
                }, Math.Max(1, retryTimes));
                // With MaxtimeRetry at 2 and the server always answering 401, pass one allows 2
                // attempts, pass two allows 1, and pass three allows Math.Max(1, 0) = 1. That
                // third 401 breaks out with two refreshes done, and the status check below throws.
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                retryTimes--;
            }
            if (response.Status != 200)
            {
                throw new DomainException("ER_12001", "Server error");
            }

            CommentCodeModel commentCode = new CommentCodeModel(code);
            // Only "rewrite" and "insert" are handled; for any other OutputType, GeneratedCode is
            // not assigned here and the model is returned as constructed.
            if (response.Data.OutputType == "rewrite")
            {
                commentCode.GeneratedCode = CleanResponse(response.Data.Output[0].Content);
            }
            if (response.Data.OutputType == "insert")
            {
                int lineIndex = 0;
                StringBuilder codeBuilder = new StringBuilder();
                Regex carriageReturn = new Regex("\\r");
                // Each output whose StartPos[0] equals a line's zero-based index is written before
                // that line, so StartPos acts as (line, column). Splitting on "\n" leaves any "\r"
                // at the end of each line. Example: code "a\nb" with one output at [1, 4] holding
                // "// x" gives the lines "a", "    // x", "b".
                foreach (var line in Regex.Split(code, "\n"))
                {
                    if (response.Data.Output.Where(p => p.StartPos[0] == lineIndex).Any())
                    {
                        var values = response.Data.Output.Where(p => p.StartPos[0] == lineIndex);

                        if (values != null && values.Any())
                        {
                            foreach (var value in values)
                            {
                                if (value != null)
                                {
                                    // Column 0 writes the content as is, in one AppendLine;
                                    // otherwise every line of the content gets StartPos[1] leading
                                    // spaces.
                                    if (value.StartPos[1] == 0)
                                    {
                                        codeBuilder.AppendLine(value.Content);
                                    }
                                    else
                                    {
                                        foreach (var childline in Regex.Split(value.Content, "\n"))
                                        {
                                            codeBuilder.AppendLine(new string(' ', value.StartPos[1]) + childline);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // A line that still holds its "\r" gets only the "\n" back, keeping its CRLF ending.
                    if (carriageReturn.Matches(line).Count > 0)
                    {
                        codeBuilder.Append(line + "\n");
                    }
                    else
                    {
                        codeBuilder.AppendLine(line);
                    }
                    lineIndex++;
                }

                // Removes the line break added after the last original line.
                commentCode.GeneratedCode = codeBuilder.ToString().TrimEnd('\r', '\n');
            }
            return commentCode;

        }
        /// <summary>
        /// Strips a surrounding ``` fence. It drops the three characters at each end, then
        /// everything up to and including the first space, then everything up to and including the
        /// first "\n". Text that does not both start and end with ``` comes back unchanged.
        /// </summary>
        private string CleanResponse(string rawResponse)
        {
            if (rawResponse.StartsWith("```") && rawResponse.EndsWith("```"))
            {
                rawResponse = rawResponse.Substring(3, rawResponse.Length - 6);
                int firstSpaceIndex = rawResponse.IndexOf(" ");
                if (firstSpaceIndex != -1)
                {
                    rawResponse = rawResponse.Substring(firstSpaceIndex + 1);
                }
                int firstLineBreakIndex = rawResponse.IndexOf("\n");
                if (firstLineBreakIndex != -1)
                {
                    rawResponse = rawResponse.Substring(firstLineBreakIndex + 1);
                }
            }
            return rawResponse;
        }
        private string ToLiteral(string input)
        {
            return HttpUtility.JavaScriptStringEncode(input);
        }
    }
}
