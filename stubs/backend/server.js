// Stand-in for the remote service the extension talks to (REST + socket.io), for local runs and tests.
// It keeps real state in memory (users, profiles, tokens, conversations, chat history, quota, feedback,
// code-context files, logs) and computes every answer from the request; the language model, the web
// search and the sign-in provider behind the real service are plain stand-ins. Start: `node server.js`.
'use strict';
const http = require('http');
const crypto = require('crypto');
const path = require('path');
const { Server } = require('socket.io');

// ---------------------------------------------------------------------------------------------
// Configuration. The C# resource file (AppConfigResourcePRO) uses exactly these values: every base
// URL (NonAI_Uri / NonAI_UriAuth, NonAI_UriChat, NonAI_UriVault, NonAI_Socket_EndPoint) is
// http://localhost:5055 and each URL is base + path.
const env = process.env;
const CONFIG = {
  host: env.HOST || '127.0.0.1',
  port: Number(env.PORT || 5055),
  socketPath: '/socket.io',                                      // NonAI_Socket_Path
  accessTokenTtlMs: Number(env.ACCESS_TOKEN_TTL_MS || 10 * 60 * 1000),
  refreshTokenTtlMs: Number(env.REFRESH_TOKEN_TTL_MS || 30 * 24 * 3600 * 1000),
  latestVersion: env.LATEST_VERSION || '1.1.0',
  initialQuota: Number(env.INITIAL_QUOTA || 100),
  feedbackQuota: Number(env.FEEDBACK_QUOTA || 10),
  chunkDelayMs: Number(env.CHUNK_DELAY_MS || 20),
  maxUploadBytes: Number(env.MAX_UPLOAD_BYTES || 10 * 1024 * 1024),
  log: env.LOG !== '0',
};
const BASE = `http://localhost:${CONFIG.port}`;
const P = {
  NonAI_AuthPath: '/auth/login', NonAI_VerifiedPath: '/auth/verify', NonAI_VerifiedPathExternal: '/auth/verify-external',
  NonAI_RenewTokenPath: '/auth/refresh-token', NonAI_UserProfile: '/users/profiles', NonAI_UserInfo: '/users/info',
  NonAI_UserSelectProfile: '/users/select-profile', NonAI_HistoryPath: '/chat/history', NonAI_ChatInitPath: '/chat/init',
  NonAI_CompletionPath: '/chat/completion', NonAI_SuggestQuestionPath: '/chat/suggest-question',
  NonAI_GenCommentPath: '/chat/gen-comment', NonAI_CrossCheck: '/chat/cross-check', NonAI_NewConversation: '/conversations',
  NonAI_PromptsSent7days: '/statistics/prompts-sent-7days', NonAI_PromptsSent30days: '/statistics/prompts-sent-30days',
  NonAi_CheckUpgradeVersion: '/extension/check-upgrade', NonAI_FeedBack: '/feedback', NonAI_FeedBackUpFile: '/feedback/upload',
  NonAI_PromptLibrary: '/prompt-library', NonAI_GenerateSAS: '/vault/generate-sas', NonAI_FileUpLoadPath: '/vault/upload',
  NonAI_DeleteUpLoadPath: '/vault/delete', NonAI_ContextIndexed: '/vault/indexed', NonAI_LogEventPath: '/logging/events',
  NonAI_LogGitPath: '/logging/git', NonAI_LogErrorPath: '/logging/errors', NonAI_LogErrorSplunkPath: '/logging/splunk',
};
const PROMPTS = require('./prompts.json');

// ---------------------------------------------------------------------------------------------
// State (in memory, gone when the process ends).
const S = {
  users: new Map(), codes: new Map(), accessTokens: new Map(), refreshTokens: new Map(),
  conversations: new Map(), messageIds: new Map(), streams: new Map(),
  events: [], errors: [], splunk: [], gitlogs: [], feedback: [], uploads: [], files: [], sas: [], deletions: [],
  versionChecks: [],
};

const newId = () => crypto.randomBytes(12).toString('hex');             // Mongo-like 24-hex id
const token = () => crypto.randomBytes(32).toString('base64url');
const sha256 = (data, enc = 'hex') => crypto.createHash('sha256').update(data).digest(enc);
const iso = (ms = Date.now()) => new Date(ms).toISOString();
const sleep = (ms) => new Promise((r) => setTimeout(r, ms));

class HttpError extends Error { constructor(status, message) { super(message); this.status = status; } }
const fail = (status, message) => { throw new HttpError(status, message); };

function findOrCreateUser(username) {
  for (const u of S.users.values()) if (u.username === username) return u;
  const profiles = [['Personal', 'grp-personal'], ['Team Alpha', 'grp-alpha'], ['Team Beta', 'grp-beta']].map(([name, group], i) => ({
    _id: newId(), profileName: name, userGroupId: `${group}-${username}`,
    // the extension keeps its switches per profile, so they differ a little between profiles
    extensionConfig: {
      enableTrustLayerWithDLP: true, enableTrustLayerWithLLAMA: true, enableTrustLayerWithRule: i !== 0,
      enablePreviousMessage: true, enableSuggestNextPrompt: i !== 1, enableAutoComplete: i !== 2,
    },
  }));
  const n = S.users.size + 1;
  const user = {
    _id: newId(), username, email: `${username}@example.com`, status: 'active', quota: CONFIG.initialQuota,
    quotaFeedback: CONFIG.feedbackQuota, allowModels: ['gpt-4o', 'llama-3-70b'], profiles, selectedProfileId: profiles[0]._id,
    activeConvId: null, prompts: [],
    jira: {
      projectId: 10000 + n, projectKey: 'CVN', projectCode: 'CVN-' + n, projectName: 'CodeVista Net', location: 'Local',
      fsu: 'FSU-Dev', fsuId: 200 + n, groupId: 300 + n, groupName: 'Developers', username,
      encProjectId: sha256(`p${n}`).slice(0, 16), encFsuId: sha256(`f${n}`).slice(0, 16), encGroupId: sha256(`g${n}`).slice(0, 16),
    },
  };
  S.users.set(user._id, user);
  return user;
}

// LoginInfo / Userprofile JSON (001 Data/Entity/LoginInfo.cs, UserInfo/UserInfoResponse.cs)
function userJson(user, profile = profileOf(user)) {
  return {
    email: user.email, username: user.username, quota: user.quota, status: user.status, _id: user._id,
    allowModels: user.allowModels, extensionConfig: profile.extensionConfig, jira: user.jira,
    profileConfig: { _id: profile._id, profileName: profile.profileName, userGroupId: profile.userGroupId },
  };
}
const profileOf = (user, id) => user.profiles.find((p) => p._id === (id || user.selectedProfileId));

function issueAccessToken(userId) {
  const t = token();
  S.accessTokens.set(t, { userId, expiresAt: Date.now() + CONFIG.accessTokenTtlMs });
  return t;
}
function userForAccessToken(t) {
  const rec = t && S.accessTokens.get(t);
  return rec && rec.expiresAt > Date.now() ? S.users.get(rec.userId) : null;
}

// ---------------------------------------------------------------------------------------------
// Conversations and messages
function newConversation(user, autoCreated = false) {
  const now = iso();
  const conv = {
    _id: newId(), name: 'New conversation', owner: user._id, updatedAt: now, tags: [], createdAt: now, isDeleted: false,
    autoCreated, isSummarizeName: false, messages: [],
  };
  S.conversations.set(conv._id, conv);
  user.activeConvId = conv._id;
  return conv;
}
const convsOf = (user) => [...S.conversations.values()].filter((c) => c.owner === user._id && !c.isDeleted);
function ownConv(user, id) {
  const c = id && S.conversations.get(id);
  return c && c.owner === user._id && !c.isDeleted ? c : null;
}
function activeConv(user) {     // the conversation last used; one is auto-created when the user has none
  const c = ownConv(user, user.activeConvId) || convsOf(user).sort(byUpdatedDesc)[0] || newConversation(user, true);
  user.activeConvId = c._id;
  return c;
}
const byUpdatedDesc = (a, b) => (b.updatedAt > a.updatedAt ? 1 : b.updatedAt < a.updatedAt ? -1 : 0);
function convJson(c, user) {
  const { messages, ...rest } = c;
  const selected = user.activeConvId === c._id;
  return { ...rest, isActive: selected, isSelected: selected };
}
function addMessage(conv, fields) {
  const last = conv.messages[conv.messages.length - 1];
  const at = Math.max(Date.now(), last ? last.at + 1 : 0);   // strictly increasing inside a conversation
  const msg = { _id: newId(), convId: conv._id, type: 'text', citations: [], ...fields, at };
  conv.messages.push(msg);
  conv.updatedAt = iso(at);
  return msg;
}
const historyItem = (m) => ({
  _id: m._id, convId: m.convId, role: m.role, type: m.type, message: m.message, createdAt: iso(m.at),
  citations: m.citations, messageId: m.messageId,
});

// ---------------------------------------------------------------------------------------------
// Text helpers used to compute answers from the request
const STOP = new Set(('the a an and or but if then else of to in on for with by is are was were be been being it its this that ' +
  'these those what which who how why when where can could should would will shall do does did please me my i you your we our us ' +
  'explain write make create add show give tell about from into as at not no yes use using code function method class help want ' +
  'need some any all there here have has had get set new like just also only than more most very same other such each asked ' +
  'question terms key sketch built').split(' '));
const CS_KEYWORDS = new Set(('abstract base bool break byte case catch char checked const continue decimal default delegate double ' +
  'enum event explicit extern false finally fixed float foreach goto implicit int interface internal lock long namespace null ' +
  'object operator out override params private protected public readonly ref return sbyte sealed short sizeof stackalloc static ' +
  'string struct switch this throw true try typeof uint ulong unchecked unsafe ushort using virtual void volatile while var').split(' '));
const words = (text) => String(text || '').match(/[A-Za-z_][A-Za-z0-9_]*/g) || [];
function keywords(text, n = 4) {
  const seen = new Set(); const out = [];
  for (const w of words(text)) {
    const k = w.toLowerCase();
    if (w.length < 3 || STOP.has(k) || CS_KEYWORDS.has(k) || seen.has(k)) continue;
    seen.add(k); out.push(w);
    if (out.length >= n) break;
  }
  return out;
}
const pascal = (w) => w.charAt(0).toUpperCase() + w.slice(1);
const camel = (w) => { const c = w.charAt(0).toLowerCase() + w.slice(1); return CS_KEYWORDS.has(c) ? c + 'Value' : c; };
const firstLine = (t, max = 80) => { const l = String(t).trim().split(/\r?\n/)[0]; return l.length > max ? l.slice(0, max - 3) + '...' : l; };
const declared = (code) => [...String(code || '').matchAll(/\b(?:class|interface|struct|enum|record|void|Task|function|def)\s+([A-Za-z_]\w*)/g)].map((m) => m[1]);
const countLines = (t) => (t ? String(t).replace(/\r?\n$/, '').split(/\r?\n/).length : 0);

function citationsFor(text, numResults = 3, count = 2) {
  const sentences = String(text).replace(/```[\s\S]*?```/g, ' ').split(/(?<=[.!?])\s+|\n+/).map((s) => s.trim()).filter((s) => words(s).length >= 3);
  const picked = (sentences.length ? sentences : [String(text).trim()]).slice(0, count);
  return picked.map((sentence) => {
    const keys = keywords(sentence, numResults);
    return {
      message_id: '', summary: firstLine(sentence, 120), _id: newId(), createdAt: iso(), updatedAt: iso(),
      results: (keys.length ? keys : ['reference']).map((k) => ({
        title: `${pascal(k)} – reference notes`, link: `${BASE}/docs/${encodeURIComponent(k.toLowerCase())}`,
        displayLink: `localhost:${CONFIG.port}`, snippet: `"${firstLine(sentence, 100)}" – matched on “${k}”.`, _id: newId(),
      })),
    };
  });
}
function citationsMarkdown(citations) {
  const lines = ['', '**Citations:**'];
  let i = 0;
  for (const c of citations) for (const r of c.results) lines.push(`- Source [${++i}]: [${r.title}](${r.link})`);
  return lines.join('\n') + '\n';
}

// The chat answer: repeats the question's words and builds a C# block from identifiers found in it.
function composeAnswer(q) {
  const human = q.human;
  const fromCode = declared(q.pageContent);
  const keys = keywords(`${fromCode.join(' ')} ${human.replace(/\/web_search/gi, ' ')}`, 4);
  const cls = pascal(keys[0] || 'Sample') + (fromCode.includes(keys[0]) ? 'Extensions' : 'Service');
  let method = pascal(keys[1] || 'Process');
  if (method === cls) method = 'Handle' + method;
  const param = camel(keys[2] || 'input');
  if (q.inline) {
    const body = q.pageContent ? q.pageContent.replace(/\s+$/, '') : `public string ${method}(string ${param}) => ${param};`;
    return `Suggested change for "${firstLine(human)}":\n\n\`\`\`csharp\n// ${firstLine(human)}\n${body}\n\`\`\`\n` +
      `The selection has ${countLines(q.pageContent)} line(s); the comment states the intent${keys.length ? ` (${keys.map((k) => '`' + k + '`').join(', ')})` : ''}.\n`;
  }
  const parts = [`You asked: "${human.length > 300 ? human.slice(0, 297) + '...' : human}"`, ''];
  parts.push(keys.length ? `The key terms are ${keys.map((k) => '`' + k + '`').join(', ')}.` : 'Your question has no distinctive terms, so here is a generic sketch.');
  if (q.pageContent) parts.push(`The selected code has ${countLines(q.pageContent)} line(s)${fromCode.length ? ` and declares ${fromCode.slice(0, 4).map((d) => '`' + d + '`').join(', ')}` : ''}.`);
  if (q.filePaths.length) parts.push(`Referenced files: ${q.filePaths.map((f) => path.posix.basename(String(f).replace(/\\/g, '/'))).join(', ')}.`);
  if (q.historyCount) parts.push(`This conversation already has ${q.historyCount} earlier message(s); they were taken into account.`);
  parts.push('', 'Here is a C# sketch built from those terms:', '', '```csharp', 'using System;', '',
    `public class ${cls}`, '{', `    // ${firstLine(human)}`, `    public string ${method}(string ${param})`, '    {',
    `        if (string.IsNullOrEmpty(${param}))`, '        {',
    `            throw new ArgumentException("${param} is required", nameof(${param}));`, '        }',
    `        return $"${method}: {${param}}";`, '    }', '}', '```', '',
    `\`${cls}.${method}\` checks \`${param}\` and returns a description of it. Rename the members to fit your project.`);
  let text = parts.join('\n') + '\n';
  if (q.isSearchBefore) text += citationsMarkdown(citationsFor(human.replace(/\/web_search/gi, ' '), 2, 1));
  return text;
}
const chunksOf = (text, per = 3) => {
  const toks = text.match(/\s*\S+\s*/g) || [text];
  const out = [];
  for (let i = 0; i < toks.length; i += per) out.push(toks.slice(i, i + per).join(''));
  return out;
};

// Autocomplete: finish the identifier being typed from one seen earlier, then close open brackets.
function completeFrom(prefix, suffix) {
  const lines = String(prefix).split('\n');
  const line = lines[lines.length - 1];
  let text = ''; const rules = [];
  const m = /([A-Za-z_]\w*)$/.exec(line);
  if (m && m[1].length >= 2) {
    const partial = m[1];
    const before = String(prefix).slice(0, -partial.length);
    const counts = new Map();
    for (const w of words(before)) if (w.length > partial.length && w.startsWith(partial)) counts.set(w, (counts.get(w) || 0) + 1);
    const best = [...counts.entries()].sort((a, b) => b[1] - a[1] || b[0].length - a[0].length)[0];
    if (best) { text += best[0].slice(partial.length); rules.push('identifier'); }
  }
  const pairs = { '(': ')', '[': ']', '{': '}' };
  const stack = [];
  for (const ch of line.replace(/"(?:\\.|[^"\\])*"|'(?:\\.|[^'\\])*'/g, '')) {
    if (pairs[ch]) stack.push(pairs[ch]); else if (stack.length && ch === stack[stack.length - 1]) stack.pop();
  }
  const closing = stack.reverse().filter((c) => c !== '}').join('');
  if (closing && !String(suffix || '').trimStart().startsWith(closing[0])) {
    text += closing + (/^\s*(?:var|return|[\w.]+\s*=|[\w.]+\()/.test(line) ? ';' : '');
    rules.push('close-brackets');
  }
  return { text, stop_reason: text ? 'stop' : 'empty', rule_id: rules.join('+') || 'none' };
}

// Code context: one context per class-like type and per function found by a regex.
function indexContexts(text, user, file) {
  const lines = text.split(/\r?\n/);
  const blockEnd = (start) => {          // brace matching from the declaration line; the line itself if no block
    let depth = 0, opened = false;
    for (let i = start; i < lines.length; i++) {
      for (const ch of lines[i]) {
        if (ch === '{') { depth++; opened = true; } else if (ch === '}') depth--;
        if (opened && depth === 0) return i;
      }
      if (!opened && /;\s*$|=>/.test(lines[i])) return i;
      if (!opened && i > start + 2) return start;
    }
    return opened ? lines.length - 1 : start;
  };
  const found = [];
  const control = /^(if|for|foreach|while|switch|catch|using|return|new|lock|nameof|typeof|sizeof|else)$/;
  lines.forEach((l, i) => {
    let m = /\b(class|interface|struct|enum|record)\s+([A-Za-z_]\w*)/.exec(l.replace(/\/\/.*$/, ''));
    if (m) return found.push({ type: m[1], name: m[2], line: i });
    m = /^\s*(?:(?:public|private|protected|internal|static|virtual|override|abstract|async|sealed|extern|unsafe|partial|new)\s+)+(?:[\w<>[\],.?]+\s+)?([A-Za-z_]\w*)\s*(?:<[^>]*>)?\s*\(/.exec(l)
      || /\bfunction\s+([A-Za-z_$][\w$]*)\s*\(/.exec(l) || /^\s*(?:async\s+)?def\s+([A-Za-z_]\w*)\s*\(/.exec(l);
    if (m && !control.test(m[1])) found.push({ type: 'function', name: m[1], line: i });
  });
  for (const f of found) f.end = blockEnd(f.line);
  const now = Date.now();
  const ctx = found.map((f) => {
    const parent = found.filter((p) => p !== f && p.type !== 'function' && p.line <= f.line && p.end >= f.end && p.line !== f.line).pop();
    const code = lines.slice(f.line, f.end + 1).join('\n').slice(0, 2000);
    return {
      user_id: user._id, symbol_id: sha256(`${user._id}|${file.localPath}|${f.type}|${f.name}|${f.line}`).slice(0, 24),
      symbol_name: f.name, symbol_type: f.type, parent_id: parent ? sha256(`${user._id}|${file.localPath}|${parent.type}|${parent.name}|${parent.line}`).slice(0, 24) : null,
      parent_name: parent ? parent.name : null, file_path: file.path, time_sync: now, local_file_path: file.localPath,
      token: Math.ceil(code.length / 4), code,
    };
  });
  if (!ctx.length) {
    ctx.push({ user_id: user._id, symbol_id: sha256(`${user._id}|${file.localPath}|file`).slice(0, 24), symbol_name: file.fileName,
      symbol_type: 'file', parent_id: null, parent_name: null, file_path: file.path, time_sync: now, local_file_path: file.localPath,
      token: Math.ceil(text.length / 4), code: text.slice(0, 2000) });
  }
  return ctx;
}
const isBinary = (buf) => buf.subarray(0, 8000).includes(0) || !Buffer.from(buf.toString('utf8'), 'utf8').equals(buf);

// ---------------------------------------------------------------------------------------------
// HTTP plumbing
function readBody(req) {
  return new Promise((resolve, reject) => {
    const parts = []; let size = 0;
    req.on('data', (c) => { size += c.length; if (size <= CONFIG.maxUploadBytes + 1024 * 1024) parts.push(c); });
    req.on('end', () => resolve({ buf: Buffer.concat(parts), tooLarge: size > CONFIG.maxUploadBytes }));
    req.on('error', reject);
  });
}
// Multipart parser; it also accepts "application/octet-stream; boundary=..." (the upload header's Content-Type).
function parseMultipart(buf, boundary) {
  const out = []; const delim = Buffer.from('--' + boundary);
  let pos = buf.indexOf(delim);
  while (pos !== -1) {
    pos += delim.length;
    if (buf.subarray(pos, pos + 2).toString() === '--') break;
    const headEnd = buf.indexOf('\r\n\r\n', pos);
    if (headEnd === -1) break;
    const next = buf.indexOf(Buffer.from('\r\n--' + boundary), headEnd + 4);
    if (next === -1) break;
    const head = buf.subarray(pos, headEnd).toString('utf8');
    const filename = /filename\*=(?:UTF-8'')?([^;\r\n]+)/i.exec(head) || /filename="([^"]*)"/i.exec(head) || /filename=([^;\r\n]+)/i.exec(head);
    out.push({
      name: (/[;\s]name="([^"]*)"/i.exec(head) || /[;\s]name=([^;\r\n]+)/i.exec(head) || [])[1] || '',
      filename: filename ? decodeURIComponent(filename[1].trim()) : null,
      contentType: (/content-type:\s*([^\r\n]+)/i.exec(head) || [])[1] || null, data: buf.subarray(headEnd + 4, next),
    });
    pos = next + 2;
  }
  return out;
}
function parseBody(req, buf) {
  const ct = req.headers['content-type'] || '';
  const boundary = /boundary=(?:"([^"]+)"|([^;\s]+))/i.exec(ct);
  if (boundary) {
    const parts = parseMultipart(buf, boundary[1] || boundary[2]);
    const fields = {};
    for (const p of parts) if (p.filename === null) fields[p.name] = p.data.toString('utf8');
    return { json: fields, files: parts.filter((p) => p.filename !== null) };
  }
  const text = buf.toString('utf8').trim();
  if (!text) return { json: {}, files: [] };
  if (/json/i.test(ct) || (!/octet-stream/i.test(ct) && /^[[{"]/.test(text))) {
    try { return { json: JSON.parse(text), files: [] }; } catch { fail(400, 'Body is not valid JSON'); }
  }
  if (/x-www-form-urlencoded/i.test(ct)) return { json: Object.fromEntries(new URLSearchParams(text)), files: [] };
  return { json: {}, files: [], raw: buf };
}
// Reads a field whatever its casing (e.g. CodeVerified / codeVerified).
const field = (obj, name) => { if (!obj || typeof obj !== 'object') return undefined; const k = Object.keys(obj).find((x) => x.toLowerCase() === name.toLowerCase()); return k === undefined ? undefined : obj[k]; };

const ROUTES = [];
function route(methods, pattern, handler, opts = {}) {
  const re = typeof pattern === 'string' ? new RegExp('^' + pattern.replace(/[.*+?^${}()|[\]\\]/g, '\\$&') + '/?$') : pattern;
  ROUTES.push({ methods: methods.split(','), re, handler, auth: opts.auth !== false, largeStatus: opts.largeStatus || 413 });
}
function send(res, status, body, type = 'application/json; charset=utf-8') {
  const text = typeof body === 'string' ? body : JSON.stringify(body);
  res.writeHead(status, { 'Content-Type': type, 'Content-Length': Buffer.byteLength(text) });
  res.end(text);
}

async function handle(req, res) {
  const url = new URL(req.url, BASE);
  const { buf, tooLarge } = await readBody(req);
  const matches = ROUTES.map((r) => ({ r, m: r.re.exec(url.pathname) })).filter((x) => x.m);
  const hit = matches.find((x) => x.r.methods.includes(req.method));
  if (!hit) fail(matches.length ? 405 : 404, matches.length ? `${req.method} not allowed on ${url.pathname}` : `No endpoint ${url.pathname}`);
  const ctx = { req, url, params: hit.m.slice(1), query: Object.fromEntries(url.searchParams), headers: req.headers, tooLarge };
  if (hit.r.auth) {
    const auth = /^Bearer\s+(\S+)\s*$/i.exec(req.headers.authorization || '');
    ctx.user = auth && userForAccessToken(auth[1]);
    if (!ctx.user) fail(401, auth ? 'Access token is unknown or expired' : 'Missing Bearer token');
    const pid = req.headers.profileid;
    ctx.profile = profileOf(ctx.user, pid);
    if (!ctx.profile) fail(400, `Profile ${pid} does not belong to this user`);
  }
  if (tooLarge) fail(hit.r.largeStatus, hit.r.largeStatus === 500 ? 'File too large' : 'Request body too large');
  Object.assign(ctx, parseBody(req, buf));
  const out = await hit.r.handler(ctx);
  if (out && out.__html) send(res, 200, out.__html, 'text/html; charset=utf-8'); else send(res, 200, out || {});
}

const server = http.createServer((req, res) => {
  const started = Date.now();
  handle(req, res).catch((err) => {
    const status = err instanceof HttpError ? err.status : 500;
    if (status === 500) console.error(err);
    send(res, status, { status, success: false, message: err.message, errors: err.message });
  }).finally(() => CONFIG.log && console.log(`${req.method} ${req.url.split('?')[0]} -> ${res.statusCode} (${Date.now() - started} ms)`));
});

// ---------------------------------------------------------------------------------------------
// Sign-in (stand-in provider) and tokens
const PROVIDERS = { microsoft: false, google: true, github: true };  // provider -> isExternal
const esc = (s) => String(s).replace(/[&<>"]/g, (c) => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c]));

route('GET', P.NonAI_AuthPath, ({ query }) => {
  const provider = String(query.provider || '').toLowerCase();
  if (!(provider in PROVIDERS)) fail(400, 'provider must be microsoft, google or github');
  if (!/^[A-Za-z0-9_-]{43}$/.test(query.code_challenge || '')) fail(400, 'code_challenge must be base64url(SHA-256(verifier)) without padding');
  if (!/^[A-Za-z0-9._-]{1,64}$/.test(query.state || '')) fail(400, 'state is required (e.g. the login ticks)');
  const username = /^[A-Za-z0-9._-]{1,40}$/.test(query.user || '') ? query.user : 'developer';
  const user = findOrCreateUser(username);
  const code = token();
  S.codes.set(code, { challenge: query.code_challenge, provider, isExternal: PROVIDERS[provider], userId: user._id, used: false, expiresAt: Date.now() + 10 * 60 * 1000 });
  const arg = `code=${code}&state=${query.state}&isExternal=${PROVIDERS[provider]}`;
  return { __html: `<!doctype html>
<html><head><meta charset="utf-8"><title>CodeVista sign-in (stand-in)</title></head>
<body>
<h1>Signed in with ${esc(provider)} as ${esc(user.username)}</h1>
<p>The real page now starts Visual Studio with this command line:</p>
<pre>devenv /vistalogin "${esc(arg)}"</pre>
<p>Callback argument: <code id="vistalogin" data-arg="${esc(arg)}">${arg}</code></p>
</body></html>
` };
}, { auth: false });

function verify(ctx) {
  const body = ctx.json;
  const code = field(body, 'AuthCode'); const verifier = field(body, 'CodeVerified');
  const rec = typeof code === 'string' && S.codes.get(code);
  if (!rec || rec.used || rec.expiresAt < Date.now()) fail(401, 'Authorization code is unknown, used or expired');
  if (typeof verifier !== 'string' || sha256(verifier, 'base64url') !== rec.challenge) fail(401, 'CodeVerified does not match the code_challenge');
  rec.used = true;
  const user = S.users.get(rec.userId);
  const refreshToken = token(); const refreshExpires = Date.now() + CONFIG.refreshTokenTtlMs;
  S.refreshTokens.set(refreshToken, { userId: user._id, expiresAt: refreshExpires });
  return { data: { accessToken: issueAccessToken(user._id), refreshToken, refreshTokenExpireAt: iso(refreshExpires), user: userJson(user) } };
}
route('POST', P.NonAI_VerifiedPath, verify, { auth: false });
route('POST', P.NonAI_VerifiedPathExternal, verify, { auth: false });

route('POST', P.NonAI_RenewTokenPath, ({ headers, json }) => {
  const rt = headers.refreshtoken || field(json, 'RefreshToken');
  const rec = rt && S.refreshTokens.get(rt);
  if (!rec || rec.expiresAt < Date.now()) fail(401, 'Refresh token is unknown or expired');
  return { data: { accessToken: issueAccessToken(rec.userId) } };
}, { auth: false });

// ---------------------------------------------------------------------------------------------
// Users
route('POST,GET', P.NonAI_UserProfile, ({ user }) => ({ data: user.profiles.map((p) => ({ _id: p._id, profileName: p.profileName, userGroupId: p.userGroupId })) }));
route('POST,GET', P.NonAI_UserInfo, ({ user, profile }) => ({ data: { user: userJson(user, profile) } }));
route('PUT', P.NonAI_UserSelectProfile, ({ user, json }) => {
  const profile = profileOf(user, field(json, 'profileId') || '-');
  if (!profile) fail(400, 'profileId is not one of this user\'s profiles');
  user.selectedProfileId = profile._id;
  return { data: { user: userJson(user, profile) } };
});

// ---------------------------------------------------------------------------------------------
// Chat REST endpoints
route('POST', P.NonAI_HistoryPath, ({ user, json }) => {
  const convId = field(json, 'convId');
  const conv = convId ? ownConv(user, convId) : activeConv(user);
  if (!conv) return { data: { data: [] } };          // unknown conversation: nothing stored for it
  user.activeConvId = conv._id;
  const createdAt = Number(field(json, 'createdAt')) || 0;
  const size = Math.min(Math.max(Number(field(json, 'size')) || 6, 1), 100);
  const items = conv.messages.filter((m) => !createdAt || m.at < createdAt).slice(-size).reverse();
  return { data: { data: items.map(historyItem) } };
});

route('POST', P.NonAI_ChatInitPath, ({ user, json }) => {
  const convId = field(json, 'convId');
  const conv = convId ? ownConv(user, convId) : activeConv(user);
  if (!conv) fail(400, `Conversation ${convId} not found`);
  const messageId = newId();
  S.messageIds.set(messageId, { userId: user._id, convId: conv._id, state: 'new', createdAt: iso() });
  return { data: { messageId } };
});

route('POST', P.NonAI_CompletionPath, ({ json }) => {
  const doc = field(json, 'document');
  if (!doc || typeof field(doc, 'completePrefix') !== 'string') fail(400, 'document.completePrefix is required');
  return { data: completeFrom(field(doc, 'completePrefix'), field(doc, 'completeSuffix')) };
});

route('POST', P.NonAI_SuggestQuestionPath, ({ json }) => {
  const human = String(field(json, 'human_message') || '').trim();
  if (!human) fail(400, 'human_message is required');
  const [a = 'this', b] = keywords(human, 2);
  return { data: { list_question: [
    `How would I write unit tests for ${a}?`,
    `Can you show an example of ${a}${b ? ` with ${b}` : ''} and error handling?`,
    `What are common pitfalls when working with ${b || a}?`,
  ] } };
});

route('POST', P.NonAI_GenCommentPath, ({ json }) => {
  const code = field(json, 'code'); const file = String(field(json, 'path') || 'untitled');
  if (typeof code !== 'string' || !code.trim()) fail(400, 'code is required');
  const ext = path.extname(file).toLowerCase();
  const mark = ['.py', '.sh', '.ps1', '.rb', '.yml', '.yaml'].includes(ext) ? '#' : ext === '.sql' ? '--' : ext === '.vb' ? "'" : '//';
  const n = countLines(code);
  const base = path.posix.basename(file.replace(/\\/g, '/'));
  // Code that declares types or methods gets a comment inserted above each declaring line, at its indentation.
  const inserts = code.split('\n').map((line, i) => [i, declared(line)[0], line.search(/\S/)]).filter(([, name]) => name);
  if (inserts.length) {
    return { data: { output_type: 'insert', output: inserts.map(([i, name, col]) => ({
      content: `${mark} ${name}: declared in ${base}`, generated_token_num: 4, start_pos: [i, col], end_pos: [i, col],
    })) } };
  }
  const comment = `${mark} ${base}: ${n} line${n === 1 ? '' : 's'}`;
  // Content without a ``` fence: CommentCodeService.CleanResponse would cut a fenced first line at its first space.
  return { data: { output_type: 'rewrite', output: [{
    content: `${comment}\n${code}`, generated_token_num: words(comment).length, start_pos: [0, 0], end_pos: [n, 0],
  }] } };
});

route('POST', P.NonAI_CrossCheck, ({ user, json }) => {
  const prev = String(field(json, 'prev_answer') || '');
  if (!prev.trim()) fail(400, 'prev_answer is required');
  if (user.quota <= 0) fail(403, 'Quota exhausted');
  user.quota--;
  const num = Math.min(Math.max(Number(field(json, 'num_results')) || 3, 1), 10);
  const citations = citationsFor(prev, num);
  const conv = field(json, 'convId') ? ownConv(user, field(json, 'convId')) : activeConv(user);
  if (conv) {
    const answered = [...conv.messages].reverse().find((m) => m.role === 'ai' && m.type === 'text' && m.message.trim() === prev.trim());
    for (const c of citations) c.message_id = answered ? answered.messageId : '';
    const text = 'This is the result after cross check with Google search\n\n' + citations.map((c) =>
      `- ${c.summary}\n` + c.results.map((r) => `\t- [**${r.title}**](${r.link})`).join('\n')).join('\n');
    addMessage(conv, { role: 'ai', type: 'citation', message: text, citations, messageId: answered ? answered.messageId : null });
  }
  return { data: { citations, can_search: true, message: `Cross-checked ${citations.length} statement(s)`, quota: user.quota } };
});

// Conversations
route('GET', P.NonAI_NewConversation, ({ user }) => { activeConv(user); return { data: convsOf(user).sort(byUpdatedDesc).map((c) => convJson(c, user)) }; });
route('POST', P.NonAI_NewConversation, ({ user }) => ({ data: convJson(newConversation(user), user) }));
const CONV_ITEM = new RegExp(`^${P.NonAI_NewConversation}/(.+?)/?$`);
route('DELETE', P.NonAI_NewConversation, () => fail(400, 'A conversation id is required'));
const decode = (s) => { try { return decodeURIComponent(s); } catch { return s; } };
route('GET', CONV_ITEM, ({ user, params }) => {
  const text = decode(params[0]).toLowerCase();
  return { data: convsOf(user).filter((c) => c.name.toLowerCase().includes(text)).sort(byUpdatedDesc).map((c) => convJson(c, user)) };
});
route('PUT', CONV_ITEM, ({ user, params, json }) => {
  const conv = ownConv(user, decode(params[0]));
  if (!conv) fail(400, 'Conversation not found');
  const name = String(field(json, 'name') || '').trim();
  if (!name) fail(400, 'name is required');
  Object.assign(conv, { name: name.slice(0, 200), isSummarizeName: true, updatedAt: iso() });
  return { data: convJson(conv, user) };
});
route('DELETE', CONV_ITEM, ({ user, params }) => {
  const conv = ownConv(user, decode(params[0]));
  if (!conv) fail(400, 'Conversation not found');
  if (conv._id === user.activeConvId) fail(400, 'The active conversation cannot be deleted');
  if (convsOf(user).length <= 1) fail(400, 'The only conversation cannot be deleted');
  conv.isDeleted = true; conv.updatedAt = iso();
  return { data: convJson(conv, user) };
});

// Statistics, version check, prompt library
const promptsSince = (user, days) => ({ total: user.prompts.filter((p) => p.at >= Date.now() - days * 24 * 3600 * 1000).length });
route('GET,POST', P.NonAI_PromptsSent7days, ({ user }) => promptsSince(user, 7));
route('GET,POST', P.NonAI_PromptsSent30days, ({ user }) => promptsSince(user, 30));

const version = (v) => (/^\d+(\.\d+){0,3}$/.test(v) ? v.split('.').map(Number) : null);
const cmpVersion = (a, b) => { for (let i = 0; i < 4; i++) { const d = (a[i] || 0) - (b[i] || 0); if (d) return Math.sign(d); } return 0; };
route('POST,GET', new RegExp(`^${P.NonAi_CheckUpgradeVersion}/([^/]+)/current-version/([^/]+)/?$`), ({ params }) => {
  const [ide, current] = params.map(decode);
  const cur = version(current);
  if (!cur) fail(400, `Invalid version ${current}`);
  const need = cmpVersion(cur, version(CONFIG.latestVersion)) < 0;
  S.versionChecks.push({ ide, currentVersion: current, isNeedUpgrade: need, at: iso() });
  return { isNeedUpgrade: need, needUpgradeVersion: need ? CONFIG.latestVersion : null, latestVersion: CONFIG.latestVersion };
}, { auth: false });

route('GET', P.NonAI_PromptLibrary, ({ query }) => {
  const name = String(query.name || '').toLowerCase();
  const page = Math.max(parseInt(query.page, 10) || 1, 1);
  const size = Math.min(Math.max(parseInt(query.size, 10) || 10, 1), 100);
  const all = PROMPTS.filter((p) => p.name.toLowerCase().includes(name));
  return { data: { data: all.slice((page - 1) * size, page * size), metadata: { total: all.length, page, size } } };
});

// Feedback
route('POST', P.NonAI_FeedBack, ({ user, json, files }) => {
  if (user.quotaFeedback <= 0) fail(403, 'Feedback quota exhausted');
  const fid = field(json, 'feedbackId');
  const upload = fid ? S.uploads.find((u) => u.feedbackId === fid && u.userId === user._id) : null;
  if (fid && !upload) fail(400, `feedbackId ${fid} does not match an upload`);
  user.quotaFeedback--;
  S.feedback.push({
    _id: newId(), userId: user._id, feedbackType: field(json, 'feedbackType'), userMsg: field(json, 'userMsg'), aiMsg: field(json, 'aiMsg'),
    messageFeedback: field(json, 'messageFeedback'), error: field(json, 'error'), feedbackId: fid || null, linkedUpload: upload ? upload.fileName : null,
    attachments: files.map((f) => ({ name: f.name, fileName: f.filename, size: f.data.length })), at: iso(),
  });
  return { data: { quotaFeedback: user.quotaFeedback } };
}, { largeStatus: 500 });
route('POST', P.NonAI_FeedBackUpFile, ({ user, headers, files, raw }) => {
  const file = files[0] || (raw && raw.length ? { name: headers.filename, filename: headers.filename, data: raw } : null);
  if (!file || !file.data.length) fail(400, 'No file in the request');
  const rec = { feedbackId: newId(), userId: user._id, fileName: file.filename || headers.filename || file.name, partName: file.name,
    headerFileName: headers.filename || null, size: file.data.length, sha256: sha256(file.data), at: iso() };
  S.uploads.push(rec);
  return { data: { feedbackid: rec.feedbackId } };
}, { largeStatus: 500 });      // FeedBackService maps 500 to "File too large"

// ---------------------------------------------------------------------------------------------
// Code context (vault)
const blobPath = (user, workspace, local, fileName) => {
  const l = String(local || '').replace(/\\/g, '/'); const w = String(workspace || '').replace(/\\/g, '/').replace(/\/$/, '');
  const rel = w && l.toLowerCase().startsWith(w.toLowerCase() + '/') ? l.slice(w.length + 1) : fileName || path.posix.basename(l);
  return `${user._id}/${sha256(w.toLowerCase()).slice(0, 8)}/${rel}`;
};
route('POST', P.NonAI_GenerateSAS, ({ user, json }) => {
  const fileName = field(json, 'fileName');
  if (!fileName) fail(400, 'fileName is required');
  const rec = { userId: user._id, fileName, workspacePath: field(json, 'workspacePath') || '', localPath: field(json, 'localPath') || '',
    fileSize: Number(field(json, 'fileSize')) || 0, fileHash: field(json, 'fileHash') || '', os: field(json, 'os') || '', sig: token(), at: iso() };
  rec.path = blobPath(user, rec.workspacePath, rec.localPath, fileName);
  S.sas.push(rec);
  return { data: { sasUrl: `${BASE}${P.NonAI_FileUpLoadPath}?path=${encodeURIComponent(rec.path)}&sig=${rec.sig}`, path: rec.path, endpoint: `${BASE}${P.NonAI_FileUpLoadPath}` } };
});

route('POST,PUT', P.NonAI_FileUpLoadPath, ({ user, headers, files, raw, query }) => {
  const h = (n) => headers[n.toLowerCase()] || '';
  const parts = files.length ? files : raw && raw.length ? [{ name: h('fileName'), filename: h('fileName'), data: raw }] : [];
  if (!parts.length) fail(400, 'No file in the request (send multipart/form-data with a file part)');
  const stored = parts.map((p) => {
    const pathLike = /[\\/]/.test(p.name);
    const localPath = parts.length === 1 && h('localPath') ? h('localPath') : pathLike ? p.name : p.filename || p.name;
    const fileName = (parts.length === 1 && h('fileName')) || p.filename || path.basename(localPath.replace(/\\/g, '/'));
    const sas = S.sas.filter((s) => s.userId === user._id && (s.path === query.path || (s.localPath && s.localPath === localPath))).pop();
    const file = { _id: newId(), userId: user._id, fileName, localPath, workspacePath: h('workspacePath') || (sas && sas.workspacePath) || '',
      fileHash: h('fileHash') || null, sha256: sha256(p.data), size: p.data.length, uploadedAt: iso(), status: 'indexing', error: null, contexts: [] };
    file.path = sas ? sas.path : blobPath(user, file.workspacePath, localPath, fileName);
    S.files = S.files.filter((f) => !(f.userId === user._id && f.localPath === localPath));
    S.files.push(file);
    setTimeout(() => indexAndNotify(user, file, p.data), 50);
    return { _id: file._id, fileName, localPath, path: file.path, size: file.size };
  });
  return { data: { files: stored } };
});
function indexAndNotify(user, file, data) {
  const error = !data.length ? ['EMPTY_FILE', 'The file is empty; nothing to index.'] : isBinary(data) ? ['BINARY_FILE', 'The file is binary or not UTF-8 text; it cannot be indexed.'] : null;
  const payload = { fileName: file.fileName, fullFilePath: file.localPath, metadata: { filePath: file.localPath }, data: { embedded: null, error: null, errorMsg: null } };
  if (error) {
    Object.assign(file, { status: 'failed', error: error[0] });
    [payload.data.error, payload.data.errorMsg] = error;
  } else {
    file.contexts = indexContexts(data.toString('utf8'), user, file);
    file.status = 'indexed';
    payload.data.embedded = { _id: file._id, user_id: user._id, time_sync: Date.now(), local_file_path: file.localPath,
      token: file.contexts.reduce((n, c) => n + c.token, 0), createdAt: file.uploadedAt, updatedAt: iso(), contexts: file.contexts, workplacePath: file.workspacePath };
  }
  io.to(`user:${user._id}`).emit(error ? 'EMBEDDING_FAILURE' : 'EMBEDDING_SUCCESS', payload);
}
route('PUT,POST', P.NonAI_DeleteUpLoadPath, ({ user, json }) => {
  const list = field(json, 'filePath');
  if (!Array.isArray(list)) fail(400, 'filePath must be an array');
  const want = new Set(list.map(String));
  const gone = S.files.filter((f) => f.userId === user._id && (want.has(f.localPath) || want.has(f.path)));
  S.files = S.files.filter((f) => !gone.includes(f));
  S.deletions.push({ userId: user._id, filePath: list, workplacePath: field(json, 'workplacePath'), removed: gone.map((f) => f.localPath), at: iso() });
  return { data: { deleted: gone.map((f) => f.localPath) } };
});
route('GET,POST', P.NonAI_ContextIndexed, ({ user }) => ({ data: S.files.filter((f) => f.userId === user._id).map((f) => ({
  _id: f._id, fileName: f.fileName, filePath: f.localPath, path: f.path, workspacePath: f.workspacePath, status: f.status,
  error: f.error, fileHash: f.fileHash, contexts: f.contexts.length, updatedAt: f.uploadedAt })) }));

// ---------------------------------------------------------------------------------------------
// Logging
const ingested = (count) => {
  const d = new Date();
  return { data: { day: d.getUTCDate(), month: d.toLocaleString('en', { month: 'long', timeZone: 'UTC' }), year: d.getUTCFullYear(), count,
    azureIngestedResponse: { validDataPath: `logs/${d.toISOString().slice(0, 10)}/valid`, invalidDataPath: `logs/${d.toISOString().slice(0, 10)}/invalid` },
    ingestELSResponse: { tracePath: `trace/${newId()}`, isIngestedSuccess: true } } };
};
const logInto = (list, key) => ({ user, json }) => {
  const items = key ? field(json, key) : json;
  if (!Array.isArray(items)) fail(400, key ? `${key} must be an array` : 'Body must be a JSON array');
  for (const item of items) list.push({ userId: user._id, receivedAt: iso(), ...item });
  return ingested(items.length);
};
route('POST', P.NonAI_LogEventPath, logInto(S.events, 'events'));
route('POST', P.NonAI_LogErrorPath, logInto(S.errors, 'events'));
route('POST', P.NonAI_LogGitPath, logInto(S.gitlogs, null));
route('POST', P.NonAI_LogErrorSplunkPath, ({ user, json }) => {
  if (!field(json, 'message') && !field(json, 'context')) fail(400, 'message or context is required');
  S.splunk.push({ userId: user._id, receivedAt: iso(), ...json });
  return ingested(1);
});

// ---------------------------------------------------------------------------------------------
// Read-only views for tests, and the pages behind cross-check links
const STATE = {
  events: () => S.events, errors: () => S.errors, splunk: () => S.splunk, gitlogs: () => S.gitlogs, feedback: () => S.feedback,
  uploads: () => S.uploads, files: () => S.files, deletions: () => S.deletions, sas: () => S.sas, versionChecks: () => S.versionChecks,
  users: () => [...S.users.values()].map(({ prompts, ...u }) => ({ ...u, promptCount: prompts.length })),
  conversations: () => [...S.conversations.values()].map((c) => ({ ...c, messages: c.messages.map(historyItem) })),
  messages: () => [...S.messageIds.entries()].map(([messageId, m]) => ({ messageId, ...m })),
  sockets: () => [...io.sockets.sockets.values()].map((s) => ({ id: s.id, userId: s.data.userId || null, profileId: s.data.profileId || null })),
};
route('GET', /^\/__state\/?$/, () => ({ names: Object.keys(STATE) }), { auth: false });
route('GET', /^\/__state\/([A-Za-z]+)\/?$/, ({ params }) => {
  if (!STATE[params[0]]) fail(404, `Unknown state ${params[0]}; known: ${Object.keys(STATE).join(', ')}`);
  return STATE[params[0]]();
}, { auth: false });
route('GET', /^\/docs\/([^/]+)\/?$/, ({ params }) => ({ __html: `<!doctype html><html><head><meta charset="utf-8"><title>${esc(decode(params[0]))}</title></head><body><h1>${esc(decode(params[0]))}</h1><p>Reference page of the local stand-in search.</p></body></html>` }), { auth: false });

// ---------------------------------------------------------------------------------------------
// socket.io ("connection A" of the chat window). The client emits pre-serialised JSON strings.
const io = new Server(server, { path: CONFIG.socketPath, cors: { origin: '*' } });
const parsePayload = (p) => { if (typeof p !== 'string') return p && typeof p === 'object' ? p : null; try { return JSON.parse(p); } catch { return null; } };

io.on('connection', (socket) => {
  const bind = (raw, ack) => {
    const p = parsePayload(raw);
    const user = p && userForAccessToken(p.accessToken);
    const fault = !p ? 'Invalid payload' : !user ? 'Invalid or expired access token' : p.userId && p.userId !== user._id ? 'userId does not match the access token'
      : p.profileId && !profileOf(user, p.profileId) ? 'profileId does not belong to this user' : null;
    if (fault) { socket.emit('ON_ERROR', { error: fault }); if (typeof ack === 'function') ack({ success: false, error: fault }); return; }
    if (socket.data.userId && socket.data.userId !== user._id) socket.leave(`user:${socket.data.userId}`);
    Object.assign(socket.data, { userId: user._id, profileId: profileOf(user, p.profileId)._id, accessToken: p.accessToken });
    socket.join(`user:${user._id}`);
    if (typeof ack === 'function') ack({ success: true, userId: user._id, socketId: socket.id });
  };
  socket.on('CLIENT_AUTH', bind);
  socket.on('USER_REFRESH_TOKEN', bind);

  socket.on('SEND_MESSAGE', async (raw) => {
    const req = parsePayload(raw);
    if (!req || typeof req.content !== 'object' || !req.content) return socket.emit('ON_ERROR', { error: 'Invalid SEND_MESSAGE payload' });
    const user = socket.data.userId && S.users.get(socket.data.userId);
    if (!user) return socket.emit('MISMATCH_SOCKETID', { error: 'This socket is not authenticated; emit CLIENT_AUTH first', socketId: socket.id });
    if (!userForAccessToken(socket.data.accessToken)) return socket.emit('ON_ERROR', { error: 'Access token expired; refresh the session' });
    const inline = req.content.is_inline === true;                 // only InlineChatRequest has content.is_inline
    const human = String(req.content.human_message || '').trim();
    if (!human) return socket.emit('ON_ERROR', { error: 'human_message is empty' });
    const messageId = req.messageId || newId();
    const rec = S.messageIds.get(messageId);
    if (rec && rec.userId !== user._id) return socket.emit('ON_ERROR', { error: 'messageId belongs to another user' });
    if (rec && rec.state !== 'new') return;                         // a re-send of a message already answered or stopped
    const conv = req.convId ? ownConv(user, req.convId) : rec ? ownConv(user, rec.convId) : activeConv(user);
    if (!conv) return socket.emit('ON_ERROR', { error: `Conversation ${req.convId || rec.convId} not found` });
    if (user.quota <= 0) return socket.emit('ON_ERROR', { error: 'You have run out of quota.' });
    user.quota--;
    const msg = rec || { userId: user._id, createdAt: iso() };
    Object.assign(msg, { convId: conv._id, state: 'streaming', inline });
    S.messageIds.set(messageId, msg);
    user.prompts.push({ at: Date.now(), inline, convId: conv._id, messageId });
    const historyCount = conv.messages.length;
    if (!inline) {
      user.activeConvId = conv._id;
      addMessage(conv, { role: 'user', message: human, messageId });
      if (!conv.isSummarizeName) Object.assign(conv, { name: firstLine(human, 50), isSummarizeName: true });
    }
    socket.emit('START_PROCESS_MESSAGE', { messageId, convId: conv._id });
    socket.emit('PROGRESS_STATUS', { messageId, status: req.content.file_paths && req.content.file_paths.length ? 'Reading code context' : 'Generating answer' });
    const text = composeAnswer({
      human, inline, pageContent: String(req.content.page_content || ''), filePaths: Array.isArray(req.content.file_paths) ? req.content.file_paths : [],
      isSearchBefore: !!req.isSearchBefore, historyCount: req.includeHistory ? historyCount : 0,
    });
    const stream = { userId: user._id, stopped: false };
    S.streams.set(messageId, stream);
    let sent = ''; let offset = 0;
    for (const piece of chunksOf(text)) {
      await sleep(CONFIG.chunkDelayMs);
      if (stream.stopped) break;
      sent += piece;
      socket.emit(inline ? 'INLINE_AI_RESPONSE_CHUNK' : 'AI_RESPONSE_CHUNK', inline ? { userId: user._id, messageId, offset: offset++, content: piece } : { messageId, content: piece });
    }
    S.streams.delete(messageId);
    msg.state = stream.stopped ? 'stopped' : 'done';
    const ai = inline ? { _id: newId() } : addMessage(conv, { role: 'ai', message: sent, messageId, stopped: stream.stopped });
    if (!stream.stopped) {
      socket.emit(inline ? 'INLINE_AI_RESPONSE_COMPLETED' : 'AI_RESPONSE_COMPLETED',
        { _id: ai._id, messageId, convId: conv._id, userId: user._id, payload: { content: sent } });
    }
    io.to(`user:${user._id}`).emit('UPDATE_QUOTA', user.quota);
  });

  const stop = (raw, ack) => {
    const p = parsePayload(raw) || {};
    const userId = socket.data.userId;
    if (!userId) return socket.emit('MISMATCH_SOCKETID', { error: 'This socket is not authenticated; emit CLIENT_AUTH first', socketId: socket.id });
    let n = 0;
    for (const [id, s] of S.streams) if (s.userId === userId && (!p.messageId || id === p.messageId) && !s.stopped) { s.stopped = true; n++; }
    if (typeof ack === 'function') ack({ stopped: n });
  };
  socket.on('STOP_STREAMING', stop);     // {userId, messageId}; an empty messageId stops every stream of the user
  socket.on('PAUSE_STREAMING', stop);    // {messageId}
});

server.listen(CONFIG.port, CONFIG.host, () => console.log(`Backend stand-in listening on ${BASE} (socket.io path ${CONFIG.socketPath})`));
