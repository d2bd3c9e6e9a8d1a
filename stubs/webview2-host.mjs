// Stand-in for MainWindow's WebView2 control on Linux: Chromium driven by playwright-core, with the host's part.
import { existsSync, writeFileSync } from 'node:fs';
import { join, resolve } from 'node:path';
import { fileURLToPath } from 'node:url';
import { chromium } from 'playwright-core';

const webRoot = fileURLToPath(new URL('../src/Pages/', import.meta.url));
const origin = 'https://ahk.localhost';
const methods = { gui: ['Minimize', 'Maximize', 'Restore', 'StartDrag'], appCtrl: ['close', 'savePng', 'openUrl'] };

export async function open({ headless = true, saveDir = '.' } = {}) {
    const browser = await chromium.launch({
        executablePath: '/usr/bin/chromium',
        headless,
        args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking',
            '--disable-component-update', '--disable-sync', '--no-first-run'],
    });
    const context = await browser.newContext();
    await context.grantPermissions(['clipboard-read', 'clipboard-write'], { origin });
    // As SetVirtualHostNameToFolderMapping: the virtual host serves the page's folder.
    await context.route(`${origin}/**`, route => {
        const file = join(webRoot, new URL(route.request().url()).pathname);
        return existsSync(file) ? route.fulfill({ path: file }) : route.fulfill({ status: 404 });
    });
    const calls = [];
    const setMaximized = (page, on) => page.evaluate(on => document.body.classList.toggle('ahk-maximized', on), on);
    const actions = {
        Maximize: page => setMaximized(page, true),
        Restore: page => setMaximized(page, false),
        Minimize: page => setMaximized(page, false),
        savePng: (page, base64) => {
            const path = resolve(saveDir, 'spritesheet.png');
            writeFileSync(path, Buffer.from(base64, 'base64'));
            return page.evaluate(msg => setStatus(msg, 'ok'), `✔ Saved: ${path}`);
        },
        close: () => { browser.close(); },
    };
    await context.exposeBinding('__webviewHost', async ({ page }, object, method, ...args) => {
        calls.push([object, method, ...args]);
        await actions[method]?.(page, ...args);
    });
    await context.addInitScript(methods => {
        const proxy = (object, names) =>
            Object.fromEntries(names.map(m => [m, (...args) => window.__webviewHost(object, m, ...args)]));
        (window.chrome ??= {}).webview = {
            hostObjects: { gui: proxy('gui', methods.gui), appCtrl: proxy('appCtrl', methods.appCtrl) },
        };
    }, methods);
    const page = await context.newPage();
    await page.goto(`${origin}/index.html`);
    return { page, calls, browser };
}

if (process.argv[1] && resolve(process.argv[1]) === fileURLToPath(import.meta.url)) {
    const { browser } = await open({ headless: false });
    browser.on('disconnected', () => process.exit(0));
}
