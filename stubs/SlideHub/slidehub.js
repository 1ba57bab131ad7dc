// Stand-in for the live hub server ("SlideHub"): speaks the part of the ASP.NET SignalR 2
// protocol that the Microsoft.AspNet.SignalR.Client 2.4.2 .NET client uses - negotiate (no
// WebSockets offered, so the client takes Server-Sent Events), connect/reconnect as an
// event stream with keep-alives, start, send (hub invocations, answered with their result
// message) and abort. Each hub call is printed as one line "Hub.Method args" and kept;
// GET /calls returns the kept calls as JSON.
// Usage: node slidehub.js [port]   (or env SLIDEHUB_PORT; default 8087; listens on 127.0.0.1)
'use strict';
const http = require('http');
const crypto = require('crypto');

const port = Number(process.argv[2] || process.env.SLIDEHUB_PORT || 8087);
// Seconds, announced at negotiate as the real server's default does; the 2.4.2 client then uses
// it in place of any KeepAliveData set before Start. Keep-alives go out every half of it.
const keepAliveTimeout = 20;
const streams = new Map(); // connection token -> open event-stream response
const calls = [];

function sendJson(res, value)
{
    res.writeHead(200, { 'Content-Type': 'application/json; charset=UTF-8', 'Cache-Control': 'no-cache' });
    res.end(JSON.stringify(value));
}

function negotiate(res)
{
    const id = crypto.randomUUID();
    sendJson(res, {
        Url: '/signalr',
        ConnectionToken: id,
        ConnectionId: id,
        KeepAliveTimeout: keepAliveTimeout,
        DisconnectTimeout: 30,
        ConnectionTimeout: 110,
        TryWebSockets: false,
        ProtocolVersion: '2.1',
        TransportConnectTimeout: 5,
        LongPollDelay: 0
    });
}

// connect and reconnect: an event stream that stays open; a connect ends with the init
// message (S:1) the client waits for before it sends start.
function openStream(res, token, isConnect)
{
    res.writeHead(200, { 'Content-Type': 'text/event-stream', 'Cache-Control': 'no-cache' });
    res.write('data: initialized\n\n');
    if (isConnect)
    {
        res.write('data: ' + JSON.stringify({ C: 'd-' + token + '-0', S: 1, M: [] }) + '\n\n');
    }
    const timer = setInterval(() => res.write('data: {}\n\n'), keepAliveTimeout * 500);
    streams.set(token, res);
    console.log((isConnect ? 'connect ' : 'reconnect ') + token);
    res.on('close', () =>
    {
        clearInterval(timer);
        if (streams.get(token) === res)
        {
            streams.delete(token);
        }
    });
}

// A send carries one hub invocation {"H","M","A","I"}; the result {"I":"n"} is the answer.
function invoke(res, body)
{
    const invocation = JSON.parse(new URLSearchParams(body).get('data'));
    const call = { Hub: invocation.H, Method: invocation.M, Args: invocation.A || [] };
    calls.push(call);
    console.log(call.Hub + '.' + call.Method + ' ' + call.Args.map(a => JSON.stringify(a)).join(' '));
    sendJson(res, { I: String(invocation.I) });
}

function abort(res, token)
{
    const stream = streams.get(token);
    if (stream)
    {
        streams.delete(token);
        stream.end();
    }
    console.log('abort ' + token);
    res.writeHead(200);
    res.end();
}

http.createServer((req, res) =>
{
    const url = new URL(req.url, 'http://127.0.0.1');
    const token = url.searchParams.get('connectionToken');
    const command = url.pathname.startsWith('/signalr/') ? url.pathname.substring(9) : url.pathname;
    let body = '';
    req.on('data', chunk => body += chunk);
    req.on('end', () =>
    {
        try
        {
            if (command === 'negotiate')
            {
                negotiate(res);
            }
            else if ((command === 'connect' || command === 'reconnect') && token)
            {
                openStream(res, token, command === 'connect');
            }
            else if (command === 'start' && token)
            {
                sendJson(res, { Response: 'started' });
            }
            else if (command === 'send' && req.method === 'POST' && token)
            {
                invoke(res, body);
            }
            else if (command === 'abort' && req.method === 'POST' && token)
            {
                abort(res, token);
            }
            else if (command === '/calls')
            {
                sendJson(res, calls);
            }
            else
            {
                res.writeHead(404);
                res.end();
            }
        }
        catch (e)
        {
            res.writeHead(400);
            res.end(String(e));
        }
    });
}).listen(port, '127.0.0.1', () => console.log('SlideHub listening on http://127.0.0.1:' + port + '/signalr'));
